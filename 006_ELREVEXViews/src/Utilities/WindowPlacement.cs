/*
 * Saves and restores a window's position and show state as XML text by passing the Win32
 * WINDOWPLACEMENT structure through user32 and an XmlSerializer. GetPlacement reads the placement
 * of a window handle and serializes it. SetPlacement deserializes such text and applies it, so the
 * string returned by one can be handed back to the other. Both methods share one serializer and
 * one UTF-8 encoding.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace ELREVEX.Views.Utilities
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left, Top, Right, Bottom;

        public RECT(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;

        public POINT(int x, int y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// Field order and sequential layout must match the native structure, because it is passed by
    /// reference to user32; the public fields also let XmlSerializer write each one as an element.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPLACEMENT
    {
        public int length;
        public int flags;
        public int showCmd;
        public POINT minPosition;
        public POINT maxPosition;
        public RECT normalPosition;
    }

    public static class WindowPlacement
    {
        private static Encoding encoding = new UTF8Encoding();

        private static XmlSerializer serializer =
            new XmlSerializer(typeof(WINDOWPLACEMENT));

        // Restore window placement
        [DllImport("user32.dll")]
        private static extern bool SetWindowPlacement(IntPtr hWnd,
                                                      [In] ref WINDOWPLACEMENT lpwndpl);

        public static void SetPlacement(IntPtr windowHandle, string placementXml)
        {
            if (string.IsNullOrEmpty(placementXml))
            {
                return;
            }

            WINDOWPLACEMENT placement;
            var xmlBytes = encoding.GetBytes(placementXml);

            try
            {
                // Text that is not a serialized placement makes Deserialize throw
                // InvalidOperationException, which the catch below swallows, so the window keeps
                // its current placement.
                using (var memoryStream = new MemoryStream(xmlBytes))
                {
                    placement = (WINDOWPLACEMENT) serializer.Deserialize(memoryStream);
                }

                // The native call expects length to be the structure's size, so it is set here
                // instead of being taken from the text, and flags are cleared.
                placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
                placement.flags = 0;
                // A window saved while minimized comes back shown normally: 2 becomes 1, and any
                // other show command passes through unchanged.
                placement.showCmd = placement.showCmd == SW_SHOWMINIMIZED ? SW_SHOWNORMAL : placement.showCmd;
                SetWindowPlacement(windowHandle, ref placement);
            }

            catch (InvalidOperationException)
            {
            }
        }

        // Retrieve Window Placement
        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

        public static string GetPlacement(IntPtr windowHandle)
        {
            WINDOWPLACEMENT placement = new WINDOWPLACEMENT();
            GetWindowPlacement(windowHandle, out placement);

            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8))
                {
                    serializer.Serialize(xmlTextWriter, placement);
                    byte[] xmlBytes = memoryStream.ToArray();
                    return encoding.GetString(xmlBytes);
                }
            }
        }

        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;
    }
}
