/*
 * Pairs a progress-aware restore setup with a plain restore description, and converts between them
 * by copying the same three strings: backup file, destination database name and destination file
 * path.
 */
using ELREVEX.Infrastructure.Progress;

namespace ELREVEX.Infrastructure.Commands
{
    public class DatabaseRestoreSetupArgs : ProgressReportSetupArgs
    {
        public string BackupFilePath = string.Empty;
        public string DestinationDatabaseName = string.Empty;
        public string DestinationFilePath = string.Empty;

        /// <summary>
        /// Each read builds a fresh DatabaseRestoreArgs, so edits made to the returned object never
        /// reach this setup.
        /// </summary>
        public DatabaseRestoreArgs RestoreArgs => new DatabaseRestoreArgs()
        {
            BackupFilePath = BackupFilePath,
            DestinationDatabaseName = DestinationDatabaseName,
            DestinationFilePath = DestinationFilePath
        };


        public DatabaseRestoreSetupArgs()
        {
        }

        /// <summary>
        /// Copies the three strings from an existing description; a null argument fails on the
        /// first field read.
        /// </summary>
        public DatabaseRestoreSetupArgs(DatabaseRestoreArgs args)
        {
            BackupFilePath = args.BackupFilePath;
            DestinationFilePath = args.DestinationFilePath;
            DestinationDatabaseName = args.DestinationDatabaseName;
        }
    }

    public class DatabaseRestoreArgs
    {
        public string BackupFilePath = string.Empty;
        public string DestinationDatabaseName = string.Empty;
        public string DestinationFilePath = string.Empty;


        public DatabaseRestoreArgs()
        {
        }

        /// <summary>
        /// Parameter order is backup file, destination file, then database name, which differs from
        /// the field declaration order, so positional calls must follow this signature.
        /// </summary>
        public DatabaseRestoreArgs(string backupFilePath, string destinationFilePath, string destinationDatabaseName)
        {
            BackupFilePath = backupFilePath;
            DestinationFilePath = destinationFilePath;
            DestinationDatabaseName = destinationDatabaseName;
        }
    }
}
