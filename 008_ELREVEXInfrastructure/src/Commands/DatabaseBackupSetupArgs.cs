/*
 * Names a backup destination path and an optional list of surveys, on top of the inherited
 * progress-report setup.
 */
using ELREVEX.Infrastructure.Progress;
using ELREVEX.Infrastructure.VO;
using System.Collections.Generic;

namespace ELREVEX.Infrastructure.Commands
{
    public class DatabaseBackupSetupArgs : ProgressReportSetupArgs
    {
        public List<SurveyVO>? SurveyList { get; set; }
        public string? BackupFilePath { get; set; }
    }
}
