/*
 * Writes a full SQL Server backup of a survey's database to a new .mms file in the given folder
 * through SMO. SMO's progress, completion and information events go to the caller's IProgress.
 * Cancellation aborts the running backup, and the resulting SMO failure is then swallowed. Other
 * errors are reported as cancelled and rethrown.
 */
using ELREVEX.Infrastructure.Progress;
using ELREVEX.Infrastructure.VO;
using Microsoft.Data.SqlClient;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using System;
using System.IO;
using System.Windows;
using Unity;
using Prism.Events;
using System.Threading;

namespace ELREVEX.DataAccess
{
    public class DatabaseBackup
    {
        public DatabaseBackup() { }
        public DatabaseBackup(IUnityContainer container, IEventAggregator eventAggregator)
        {
        }
        public void Backup(SurveyVO survey, string backupFilePath, IProgress<ProgressReportArgs> progress, CancellationToken cancellationToken)
        {
            try
            {
                string backupFileNameIniital = $"{survey.SurveyName}.mms";
                // Splitting on invalid file-name characters and joining the pieces drops those
                // characters, so "A/B:1.mms" becomes "AB1.mms".
                string fileName = string.Concat(backupFileNameIniital.Split(Path.GetInvalidFileNameChars()));
                string backupFileName = Path.Combine(backupFilePath, Path.GetFileName(fileName));
                int index = 1;
                while (File.Exists(backupFileName))
                {
                    // Strips the last four characters (".mms") and appends the counter;
                    // "Survey.mms" becomes "Survey1.mms", then "Survey12.mms", because each try
                    // builds on the previous name.
                    backupFileName = $"{backupFileName.Substring(0, backupFileName.Length - 4)}{index}.mms";
                    index += 1;
                }
                progress.Report(new ProgressReportArgs()
                {
                    Message = $"Preparing database backup... \r\n" +
            $"Saving {survey.DatabaseName} to {backupFileName}...",
                    IsIndeterminate = true,
                });
                SqlConnection db = new SqlConnection(BOBDBConnection.GetDatabaseConnectionString(survey.DatabaseName, false));
                BackupDeviceItem bui = new BackupDeviceItem(backupFileName, DeviceType.File);
                Server server = new Server(new ServerConnection(db));
                // Initialize overwrites any backup sets already on the file, Checksum verifies
                // pages while writing, and PercentCompleteNotification of 2 raises PercentComplete
                // about every two percent.
                var bk = new Backup
                {
                    Action = BackupActionType.Database,
                    BackupSetDescription = "Survey Backup:" + DateTime.UtcNow.ToShortDateString(),
                    BackupSetName = $"Survey",
                    Database = survey.DatabaseName,
                    Initialize = true,
                    Checksum = true,
                    ContinueAfterError = true,
                    Incremental = false,
                    LogTruncation = BackupTruncateLogType.Truncate,
                    FormatMedia = false,
                    PercentCompleteNotification = 2,
                };


                bk.Devices.Add(bui);

                bk.Complete += delegate
                {
                    progress.Report(new ProgressReportArgs()
                    {
                        Message = $"Database backup complete.",
                        Percent = 100,
                    });
                };
                bk.PercentComplete += delegate (object sender, PercentCompleteEventArgs args)
                {
                    progress.Report(new ProgressReportArgs()
                    {
                        Message = args.Message,
                        Percent = args.Percent
                    });
                };
                bk.Information += delegate (object sender, ServerMessageEventArgs args)
                {

                    progress.Report(new ProgressReportArgs()
                    {
                        Message = args.Error.Message,
                    });
                };
                // Cancelling the token calls Abort on the in-flight backup, which makes SqlBackup
                // fail rather than return.
                cancellationToken.Register(bk.Abort);
                // SqlBackup blocks until the server finishes, and the handlers above fire on this
                // call's thread meanwhile.
                bk.SqlBackup(server);
            }
            catch (FailedOperationException foe)
            {
                System.Diagnostics.Debug.WriteLine(foe);
                // Swallows the failure caused by an abort so a cancelled backup returns normally,
                // and rethrows any failure that was not cancelled, without a progress report.
                if (!cancellationToken.IsCancellationRequested)
                {
                    throw;
                }
            }
            catch (OperationCanceledException)
            {
                // Rethrown before the general catch so cancellation is not reported as an error.
                throw;
            }
            catch (Exception er)
            {
                // Marks the progress as cancelled with the SQL message before rethrowing.
                progress.Report(new ProgressReportArgs()
                {
                    Message= $"Database restore cancelled. \r\nSQL Error: {er.Message}",
                    Cancelled = true,
                });
                throw;
            }

        }
    }
}
