/*
 * Opens a file or folder through the Windows shell. A missing path, or any failure from
 * Process.Start, is either rethrown as a new Exception or shown to the user in an error
 * MessageBox.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace ELREVEX.Infrastructure.ExtensionMethods
{
    public static class PathExtensions
    {
        public static void AutoLaunch(this string path, bool throwOnError = false)
        {
            try
            {
                // Both checks are false for a nonexistent path, so it fails early with a clear
                // message instead of failing inside Process.Start.
                if (!File.Exists(path) && !Directory.Exists(path))
                    throw new Exception("Path not found.");

                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                // The new Exception carries only the path and the original message, not the
                // original exception as InnerException.
                if (throwOnError)
                    throw new Exception($"Could not auto-launch {path}.\n\t{e.Message}");

                MessageBox.Show($"Could not auto-launch ({path})\n\t{e.Message}", "Error", MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }
    }
}
