/*
 * Restores a survey database from a backup file with SMO, connecting through the master database
 * because the target may not exist yet. RestoreDatabase connects, then SetupRestore builds the
 * Restore object, reads the database name from the backup header into DatabaseName and relocates
 * the data and log files. The restore is refused if that name is the survey in use. An existing
 * database of that name is removed only after the user confirms, and then the restore runs.
 * Server, Restore and DatabaseName live in fields that each call overwrites, so one instance
 * handles one restore at a time.
 */
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Progress;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using Prism.Events;
using System;
using System.Diagnostics;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using Unity;
using System.Threading;

namespace ELREVEX.DataAccess
{
    public class DatabaseRestore
    {
        protected IUnityContainer _container;
        protected IEventAggregator _eventAggregator;
        /// <summary>
        /// Started and stopped around each restore but never reset, so it accumulates time across
        /// calls.
        /// </summary>
        private Stopwatch profileRestoreTimer;
        private Server sqlServer;
        private Restore sqlRestore;
        /// <summary>
        /// Filled by SetupRestore from the backup header; it is both the conflict check key and the
        /// restore target.
        /// </summary>
        public string DatabaseName = "";
        public string NewDatabaseName = "";
        public DatabaseRestore(IUnityContainer container, IEventAggregator eventAggregator)
        {
            _container = container;
            _eventAggregator = eventAggregator;
            profileRestoreTimer = new Stopwatch();
        }
        public void RestoreDatabase(DatabaseRestoreArgs args, IProgress<ProgressReportArgs> progress, CancellationToken cancellationToken)
        {
            // Set only just before SqlRestore runs, so the failure handler drops the database only
            // when the restore itself may have left it half-built. Earlier failures leave any
            // existing database untouched.
            bool restoreStarted = false;
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                profileRestoreTimer.Start();
                progress.Report(new ProgressReportArgs()
                {
                    Message = "Preparing database restore... \r\nConnecting to server...",
                    IsIndeterminate = true,
                });
                ServerConnection connection = new ServerConnection(BOBDBConnection.GetMasterDBConnection());

                sqlServer = new Server(connection);

                progress.Report(new ProgressReportArgs()
                {
                    Message = "Preparing database restore... \r\nServer found...",
                    IsIndeterminate = true,
                });

                // Must precede the checks below, since it is what sets DatabaseName.
                SetupRestore(args, progress, cancellationToken);

                cancellationToken.ThrowIfCancellationRequested();
                progress.Report(new ProgressReportArgs()
                {
                    Message = "Database restore ready... \r\n",
                });
                if (BOBDBConnection.GetDatabaseName() == DatabaseName)
                {
                    // attempting to remove the survey currently being used.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        // The message box must be shown on the UI thread, so it is marshalled
                        // through the dispatcher because this method may run on a worker thread.
                        MessageBox.Show("This file would overwrite the survey currently in use.\r\nOpen another survey and try again.", "Cannot Restore");
                    });
                    // Caught by the general handler, which reports the failure and rethrows it.
                    throw new Exception("Cannot overwrite the survey currently in use");
                }

                cancellationToken.ThrowIfCancellationRequested();
                // remove the offending database if it exists
                if (sqlServer.Databases.Contains(this.DatabaseName))
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (MessageBox.Show("The backup contains a version of an existing survey. \r\nRestoring this file will overwrite the existing survey. Continue?", "Overwrite Existing Survey", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                        {
                            // Dispatcher.Invoke rethrows this on the calling thread, so a declined
                            // overwrite ends the restore through the general handler before
                            // anything is removed.
                            throw new Exception("User cancelled overwrite");
                        }
                    });
                    cancellationToken.ThrowIfCancellationRequested();
                    progress.Report(new ProgressReportArgs()
                    {
                        Message = "Database restore ready... \r\nRemoving existing survey",
                    });
                    // Ends the connections to the database so it can be detached or dropped.
                    sqlServer.KillAllProcesses(this.DatabaseName);
                    //get the database to access it's status more reliably
                    var dbToRemove = sqlServer.Databases[this.DatabaseName];

                    //Always ensures ALL users are kicked out. Stalled applications were able to retain access with "UserAccess.Restricted"
                    dbToRemove.DatabaseOptions.UserAccess = DatabaseUserAccess.Single;
                    //If the database is restoring, detach it; otherwise remove it
                    if ((dbToRemove.Status & DatabaseStatus.Restoring) > 0)
                    {
                        // Passing false skips updating statistics before the detach.
                        sqlServer.DetachDatabase(this.DatabaseName, false);
                    }
                    else
                    {
                        // KillDatabase drops the database along with its files.
                        sqlServer.KillDatabase(this.DatabaseName);
                    }

                    progress.Report(new ProgressReportArgs()
                    {
                        Message = "Database restore ready... \r\nDone removing existing survey",
                    });

                    cancellationToken.ThrowIfCancellationRequested();
                }
                progress.Report(new ProgressReportArgs()
                {
                    Message = $"Restoring survey... \r\n",
                });
                restoreStarted = true;
                sqlRestore.SqlRestore(sqlServer);
                // Refreshing updates SMO's cached server and database list so the restored
                // database appears in it.
                sqlServer.Refresh();
                sqlServer.Databases.Refresh(true);

                profileRestoreTimer.Stop();
                progress.Report(new ProgressReportArgs()
                {
                    Message = "Database restore complete.",
                    Percent = 100,
                });
            }
            catch (FailedOperationException er)
            {
                progress.Report(new ProgressReportArgs()
                {
                    Message = $"Database restore failed. \r\n{er.Message}",
                    Cancelled = true,
                });
                //Rollback / remove a broken database from SQL
                if (restoreStarted)
                {
                    // Drops the partly restored database so a broken copy is not left on the
                    // server; an OperationCanceledException skips this.
                    sqlServer.KillDatabase(this.DatabaseName);
                }
                throw;
            }
            catch (OperationCanceledException)
            {
                // Rethrown unreported so cancellation is not shown as a failure.
                throw;
            }
            catch (Exception er)
            {
                progress.Report(new ProgressReportArgs()
                {
                    Message = $"Database restore failed. \r\n{er.Message}",
                    Cancelled = true,
                });
                throw;
            }
        }

        /// <summary>
        /// Builds the Restore object, hooks its events to progress and cancellation, and fills
        /// DatabaseName and the file relocations. It uses sqlServer, so RestoreDatabase must
        /// connect first.
        /// </summary>
        private void SetupRestore(DatabaseRestoreArgs args, IProgress<ProgressReportArgs> progress, CancellationToken cancellationToken)
        {
            var bbi = new BackupDeviceItem(args.BackupFilePath, DeviceType.File);
            progress.Report(new ProgressReportArgs()
            {
                Message = "Preparing database restore... \r\nCreating restore...",
            });

            //Setup the restore object
            sqlRestore = new Restore
            {
                Action = RestoreActionType.Database,
                NoRecovery = false,
                ReplaceDatabase = true,
                PercentCompleteNotification = 2,
            };

            // ReplaceDatabase lets the restore overwrite an existing database, and with NoRecovery
            // false the database is left online and usable.
            sqlRestore.Devices.Add(bbi);
            sqlRestore.Complete += delegate
            {
                progress.Report(new ProgressReportArgs()
                {
                    Message = $"Database backup complete.",
                    Percent = 100,
                });
            };
            sqlRestore.PercentComplete += delegate (object sender, PercentCompleteEventArgs eventArgs)
            {
                progress.Report(new ProgressReportArgs()
                {
                    Message = eventArgs.Message,
                    Percent = eventArgs.Percent,
                });
            };
            sqlRestore.Information += delegate (object sender, ServerMessageEventArgs eventArgs)
            {

                progress.Report(new ProgressReportArgs()
                {
                    Message = eventArgs.Error.Message,
                });
            };
            // Registered before the header is read, so a cancel from here on aborts the SMO
            // operation.
            cancellationToken.Register(sqlRestore.Abort);
            cancellationToken.ThrowIfCancellationRequested();
            progress.Report(new ProgressReportArgs()
            {
                Message = "Preparing database restore... \r\nSearching for backup file...",
            });
            //Retrieve the header record for the selected backup
            DataTable table = sqlRestore.ReadBackupHeader(sqlServer);

            //Retrieve the name of the datbase from the backup
            string databaseName = table.Rows[0].Field<string>("DatabaseName");
            // A null or empty name is reported as a missing backup file.
            if (string.IsNullOrEmpty(databaseName))
            {
                throw new Exception($"Unable to find back up file at {args.BackupFilePath} ");
            }
            DatabaseName = databaseName;
            // A name that holds a path keeps only the file name without its extension, so
            // "C:\Data\Survey1.mdf" becomes "Survey1".
            if (databaseName.Contains("\\"))
            {
                DatabaseName = Path.GetFileNameWithoutExtension(databaseName);
            }
            sqlRestore.Database = DatabaseName;

            //Relocate both the MDF and LDF files to the correct location


            args.DestinationFilePath = SQLUtils.GetSurveyDatabaseFolder(args.DestinationFilePath, sqlServer);
            // For DatabaseName "Survey1" these are "Survey1.mdf" and "Survey1_Log.ldf" in the
            // folder chosen by SQLUtils.
            var MDFFilePath = Path.Combine(args.DestinationFilePath, DatabaseName + ".mdf");
            var LDFFilePath = Path.Combine(args.DestinationFilePath, DatabaseName + "_Log.ldf");

            // Relocate the .mdf and .ldf
            var fileList = sqlRestore.ReadFileList(sqlServer).AsEnumerable();
            // File-list rows of Type "D" are data files and "L" are log files. Only the first of
            // each is relocated, and First throws if the backup has none of that type.
            sqlRestore.RelocateFiles.Add(new RelocateFile(fileList.First(r => r.Field<string>("Type") == "D").Field<string>("LogicalName"), MDFFilePath));
            sqlRestore.RelocateFiles.Add(new RelocateFile(fileList.First(r => r.Field<string>("Type") == "L").Field<string>("LogicalName"), LDFFilePath));
        }
    }
}
