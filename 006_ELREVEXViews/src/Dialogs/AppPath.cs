/*
 * Delegate types for getting an application path and for setting one; both return a string.
 */
using Microsoft.Win32;

namespace ELREVEX.Views.Dialogs
{
    public delegate string AppPathGetterDelegate();
    public delegate string AppPathSetterDelegate(string newPath);
}
