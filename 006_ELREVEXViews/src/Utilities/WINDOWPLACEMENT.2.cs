using System;
using System.Runtime.InteropServices;

namespace ELREVEX.Views.Utilities;

/// <summary>
/// Sequential layout so the field order matches the Win32 WINDOWPLACEMENT structure when
/// marshalled.
/// </summary>
[Serializable]
[StructLayout(LayoutKind.Sequential)]
public struct WINDOWPLACEMENT
{
    /// <summary>
    /// Win32 expects length to hold the size of this struct in bytes before the call.
    /// </summary>
    public int length;
    public int flags;
    public int showCmd;
    public POINT minPosition;
    public POINT maxPosition;
    public RECT normalPosition;
}
