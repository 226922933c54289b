/*
 * Reads the cursor position in screen pixels through the Win32 GetCursorPos call, then converts it
 * with PointFromScreen into coordinates relative to the given WPF visual.
 */
namespace ELREVEX.Views.Utilities.ListDragDropManager
{
	using System;
	using System.Runtime.InteropServices;
	using System.Windows;
	using System.Windows.Media;

	public class MouseUtilities
	{
		/// <summary>
		/// Sequential layout keeps the two 32-bit fields in the order of the Win32 POINT structure.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct Win32Point
		{
			public Int32 X;
			public Int32 Y;

		};

		[DllImport("user32.dll")]
		private static extern bool GetCursorPos(ref Win32Point pt);

		[DllImport("user32.dll")]
		private static extern bool ScreenToClient(IntPtr hwnd, ref Win32Point pt);

		public static Point GetMousePosition(Visual relativeTo)
		{
			Win32Point screenMousePosition = new Win32Point (); GetCursorPos(ref screenMousePosition);

			// PointFromScreen throws if the visual is not connected to a presentation source.
			return relativeTo.PointFromScreen(new Point (screenMousePosition.X, screenMousePosition.Y));
		}
	}
}
