/*
 * Describes one database backup: the target file, the database name, the survey, and two callbacks
 * typed as the SMO event delegates for completion messages and percent-complete notices.
 */
using ELREVEX.Infrastructure.Progress;
using ELREVEX.Infrastructure.VO;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;

namespace ELREVEX.Infrastructure.Commands
{
    public class DatabaseBackupArgs : ProgressReportSetupArgs
    {
        public string BackupFilePath = null!;
        public string DatabaseName = null!;
        public SurveyVO Survey { get; set; } = null!;
        public ServerMessageEventHandler Complete = null!;
        public PercentCompleteEventHandler PercentComplete = null!;

        /// <summary>
        /// Leaves every member at its null-forgiving default, so callers must fill in each field
        /// before use.
        /// </summary>
        public DatabaseBackupArgs()
        {
        }

        /// <summary>
        /// Sets everything except Survey, which stays at its null-forgiving default.
        /// </summary>
        public DatabaseBackupArgs(string backupFilePath, string databaseName,
            PercentCompleteEventHandler percentComplete, ServerMessageEventHandler complete)
        {
            BackupFilePath = backupFilePath;
            DatabaseName = databaseName;
            Complete = complete;
            PercentComplete = percentComplete;
        }
    }
}
