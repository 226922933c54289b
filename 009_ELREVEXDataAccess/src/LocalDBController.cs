/*
 * Prepares the LocalDB server instance: it first checks that the configured LocalDB executable
 * exists, then runs it with "create <instance> -s" to create and start the instance.
 * InitNewestServerInstance runs these steps in that order and stops with false at the first
 * failure, after the user has seen a message box. Paths and instance names come from
 * ConnectionSettings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Logging;

namespace ELREVEX.DataAccess
{
    public static class LocalDBController
    {
        internal const string _legacyServerName = "MSSQLLocalDB";

        private static string _localDbVersion = "2022";

        /// <summary>
        /// Returns false on failure but does not end the process. Any shutdown the message mentions
        /// is left to the caller. A missing executable also gets a Critical log line after the user
        /// has already seen TryFindExecutable's message.
        /// </summary>
        public static bool InitNewestServerInstance()
        {
            if (!TryFindExecutable())
            {
                Logger.WriteLine($"{ConnectionSettings.LocalDbExeDir} missing {ConnectionSettings.LocalDbExeName}", LogCategory.Critical);
                return false;
            }
            if (!TryCreateNewServerInstance())
            {
                MessageBox.Show($"Unable to create {ConnectionSettings.ServerInstance}. \r\nPlease contact support. BOB will now shut down.", "Unable to Create LocalDB Server Instance");
                return false;
            }
            return true;
        }

        private static bool TryFindExecutable()
        {
            if (File.Exists(ConnectionSettings.LocalDbExePath))
            {
                return true;
            }

            MessageBox.Show($"{ConnectionSettings.LocalDbExeName} not found in {ConnectionSettings.LocalDbExeDir}. " +
                            $"\r\nPlease return to the BOB download page and select \"Install prerequisites first\".", "Missing LocalDB Executable");

            return false;
        }

        /// <summary>
        /// Runs the executable synchronously, and WaitForExit blocks the calling thread with no
        /// timeout. Only exit code 0 counts as success. If the process cannot start, the exception
        /// is logged as Critical and treated as failure, with no message box from this method.
        /// </summary>
        private static bool TryCreateNewServerInstance()
        {
            try
            {
                using (Process server = new Process())
                {
                    ProcessStartInfo localDBinfo = new ProcessStartInfo
                    {
                        FileName = ConnectionSettings.LocalDbExePath,
                        RedirectStandardOutput = true,
                        Arguments = "create " + ConnectionSettings.InstanceName + " -s"
                    };

                    server.StartInfo = localDBinfo;
                    server.Start();
                    server.WaitForExit();
                    return server.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLine("Error creating server instance " + ConnectionSettings.ServerInstance + ", " + ex.Message, LogCategory.Critical);
            }

            return false;
        }
    }

}
