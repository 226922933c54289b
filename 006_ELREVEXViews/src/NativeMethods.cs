/*
 * Declares Win32 entry points for creating and mapping named shared-memory sections, releasing
 * views and handles, and deleting GDI objects. Each returned handle or view belongs to the caller,
 * who releases it through the matching call here.
 */
using System;
using System.Runtime.InteropServices;

namespace ELREVEX.Views
{
	internal class NativeMethods
	{
		/// <summary>
		/// SetLastError lets callers read the failure code through Marshal.GetLastWin32Error. With
		/// no CharSet given, the string name is marshalled as ANSI, and the ANSI variant of the
		/// function is bound.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "CreateFileMapping", SetLastError = true)]
		internal static extern IntPtr CreateFileMapping(
			IntPtr hFile,
			IntPtr lpFileMappingAttributes,
			uint flProtect,
			uint dwMaximumSizeHigh,
			uint dwMaximumSizeLow,
			string lpName);

		[DllImport("kernel32.dll", EntryPoint = "MapViewOfFile", SetLastError = true)]
		internal static extern IntPtr MapViewOfFile(
			IntPtr hFileMappingObject,
			uint dwDesiredAccess,
			uint dwFileOffsetHigh,
			uint dwFileOffsetLow,
			uint dwNumberOfBytesToMap);

		[DllImport("kernel32.dll", EntryPoint = "UnmapViewOfFile", SetLastError = true)]
		internal static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);

		[DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
		internal static extern int CloseHandle(IntPtr hObject);

		[DllImport("gdi32", EntryPoint = "DeleteObject")]
		internal static extern int DeleteObject(IntPtr o);
	}
}
