/*
 * Saves and restores a window's placement as a string by passing its native handle to
 * WindowPlacement. The handle is zero until the window's source exists.
 */
using System.Windows;
using System.Windows.Interop;
using ELREVEX.Views.Utilities;

namespace ELREVEX.Views.ExtensionMethods
{
    public static class WindowExtensions
    {
        public static void SetPlacement(this Window window, string placementXml)
        {
            WindowInteropHelper helper = new WindowInteropHelper(window);
            WindowPlacement.SetPlacement(helper.Handle, placementXml);
        }

        public static string GetPlacement(this Window window)
        {
            WindowInteropHelper helper = new WindowInteropHelper(window);
            return WindowPlacement.GetPlacement(helper.Handle);
        }
    }
}
