/*
 * Moves survey databases from a SQL Server Express instance to LocalDB. It selects databases
 * tagged through an "Application" extended property, then for each one ends its sessions, detaches
 * it from the Express server, moves its data and log files into the survey database folder, and
 * attaches those files to the LocalDB server. MoveSurveyDatabases drives the loop, reports
 * progress and checks for cancellation between databases. MoveDatabaseFiles handles one database
 * and reports whether it now exists on the LocalDB side. The folder and both connection strings
 * are read once, when the object is created.
 */
using System;
using System.Linq;
using System.Collections.Specialized;
using System.Collections.Generic;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using System.IO;
using System.Threading;
using ELREVEX.Infrastructure;
using Microsoft.Data.SqlClient;
using System.Windows;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.Progress;
using User = ELREVEX.Infrastructure.User;
using ConnectionSettings = ELREVEX.Infrastructure.ConnectionSettings;

namespace ELREVEX.DataAccess
{
    public class SqlExpressToLocalDBConverter
    {
        /// <summary>
        /// These are initialized from application settings at construction and are protected, so a
        /// subclass can replace them.
        /// </summary>
        protected string SurveyDatabaseFolder = AppPath.GetSurveyDatabaseFolder();

        protected string ConnectionString = ExpressConnectionSettings.ConnectionString;

        protected string LocalConnectionString = ConnectionSettings.MasterConnectionString;

        public SqlExpressToLocalDBConverter()
        {
        }

        /// <summary>
        /// Copies the SMO collection into an array and then filters it. A database is kept only if
        /// it is accessible, exists, has the Normal bit set in its status, and has an Application
        /// extended property whose non-null value equals the fixed marker string.
        /// </summary>
        private List<Database> GetValidSurveyDatabases(ref Server theServer)
        {
            Database[] dbs = new Database[theServer.Databases.Count];
            theServer.Databases.CopyTo(dbs, 0);

            return dbs.Where(db => (db.IsAccessible
                        && db.State == SqlSmoState.Existing
                        && ((uint)db.Status & (uint)DatabaseStatus.Normal) > 0
                        && db.ExtendedProperties != null
                        && db.ExtendedProperties["Application"] != null
                        && !DBNull.Value.Equals(db.ExtendedProperties["Application"].Value)
                        && (string)db.ExtendedProperties["Application"].Value == "BOB"
                        )
                   ).ToList();
        }


        /// <summary>
        /// Creates the target folder first and stops with a message box if that fails. Any
        /// exception while opening the Express connection ends the method silently. Progress is
        /// reported only when at least one database qualifies. The final report is marked Completed
        /// and gives the number of databases that were actually moved.
        /// </summary>
        public void MoveSurveyDatabases(IProgress<ProgressReportArgs> progress, CancellationToken token)
        {
            SqlConnectionStringBuilder bob = new SqlConnectionStringBuilder(this.ConnectionString);
            SqlConnectionStringBuilder server = new SqlConnectionStringBuilder(this.LocalConnectionString);

            if (!IsValidDirectory(this.SurveyDatabaseFolder))
            {
                MessageBox.Show("Could not create new directory. Make sure you have file permissions to create: " + this.SurveyDatabaseFolder, "Error Converting Surveys");
                return;
            }

            using (SqlConnection sqlCon1 = new SqlConnection(bob.ConnectionString))
            {
                User.Tell("Checking for surveys to upgrade.", MessageTypes.Information, false);
                try
                {
                    sqlCon1.Open();

                    if (sqlCon1.State != System.Data.ConnectionState.Open)
                    {
                        User.Tell("Couldn't find surveys to upgrade.", MessageTypes.Information, false);
                        return;
                    }
                }
                catch (Exception)
                {
                    return;
                }


                // Both SMO Server objects wrap connections owned by the using blocks, so they must
                // not be used after this method returns.
                ServerConnection sqlExpressConnection = new ServerConnection(sqlCon1);

                Server sqlExpressServer = new Server(sqlExpressConnection);

                using (SqlConnection sqlCon2 = new SqlConnection(server.ConnectionString))
                {
                    ServerConnection localConnection = new ServerConnection(sqlCon2);

                    Server localServer = new Server(localConnection);

                    List<Database> dbList = GetValidSurveyDatabases(ref sqlExpressServer);

                    if (dbList.Count > 0)
                    {
                        User.Tell(string.Format("Upgrading {0} Survey database files. This may take a while.", dbList.Count), MessageTypes.Information, false);

                        int n = 0;
                        for (int i = 0; i < dbList.Count; i++)
                        {
                            Database db = dbList[i];
                            // Cancellation is checked before each database, so a database that has
                            // started moving is finished first, and the check throws
                            // OperationCanceledException.
                            token.ThrowIfCancellationRequested();

                            progress.Report(new ProgressReportArgs
                            {
                                IsIndeterminate = true,
                                Message = $"Relocating survey {i + 1} of {dbList.Count}\r\n" +
                                          $"Creating backup..."
                            });


                            // Databases that are skipped, such as those with a missing data file
                            // or an existing LocalDB copy, are not counted. For example, three
                            // databases with one already converted report "Relocated 2 of 3".
                            if (MoveDatabaseFiles(db, sqlExpressServer, localServer))
                            {
                                n++;
                            }

                        }
                        progress.Report(new ProgressReportArgs
                        {
                            IsIndeterminate = true,
                            Message = $"Relocated {n} of {dbList.Count}\r\n",
                            Completed = true
                        });
                    }
                }
            }
        }
        /// <summary>
        /// Creates the folder if it is missing and then checks again. A path the process may not
        /// create makes CreateDirectory throw rather than return false.
        /// </summary>
        private bool IsValidDirectory(string dir)
        {
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            if (!Directory.Exists(dir))
            {
                return false;
            }

            return true;
        }


        private bool MoveDatabaseFiles(Database db, Server server, Server localServer)
        {

            _ = db.PrimaryFilePath;
            string dbName = db.Name;

            // The log path is derived from the data file path by the _log.ldf naming rule.
            string strDBFile = db.FileGroups[0].Files[0].FileName;
            // For example, C:\Data\Survey1.mdf gives C:\Data\Survey1_log.ldf.
            string strLogFile = Path.Combine(Path.GetDirectoryName(strDBFile), Path.GetFileNameWithoutExtension(strDBFile) + "_log.ldf");

            // The new file names come from the database name, not the old file names. Database
            // Survey1 becomes <folder>\Survey1.mdf and <folder>\Survey1_log.LDF.
            string strNewDBFile = SurveyDatabaseFolder + "\\" + dbName + ".mdf";
            string strNewLogFile = SurveyDatabaseFolder + "\\" + dbName + "_log.LDF";

            string dbFileName = strDBFile;
            string logfileName = strLogFile;

            // Returns before touching either server, so a database whose data file is missing
            // stays attached to Express.
            if (!File.Exists(dbFileName))
            {
                return false;
            }

            // A database that already exists on LocalDB is left attached to Express and untouched.
            if (localServer.Databases.Contains(dbName))
            {
                User.Tell("Skipping database " + dbName + ". It has already been converted.", false);
                return false;
            }

            // Ending the open sessions first lets the detach go ahead; the second argument to
            // DetachDatabase asks SQL Server to update statistics before detaching.
            server.KillAllProcesses(dbName);

            server.DetachDatabase(dbName, true);
            Console.WriteLine(" dbFileName: {0}\n logfileName{1}", dbFileName, logfileName);
            // Each file is moved only if no file of that name exists at the target. Otherwise the
            // old file stays where it is, and the attach below uses whatever file already sits at
            // the target path.
            if (File.Exists(dbFileName) && !File.Exists(strNewDBFile))
            {
                File.Move(dbFileName, strNewDBFile);
                Console.Write("\nNEW: dbFileName:  {0}", strNewDBFile);
            }

            if (File.Exists(logfileName) && !File.Exists(strNewLogFile))
            {
                File.Move(logfileName, strNewLogFile);
                Console.Write("\nNEW: logfileName: {0}", strNewLogFile);
            }

            StringCollection filesCol = new StringCollection
                    {
                        strNewDBFile,
                        strNewLogFile
                    };

            localServer.AttachDatabase(dbName, filesCol);

            Console.Write(" -- ATTACHED!\n");

            // Refresh reloads the Databases collection so the check below can see the newly
            // attached database.
            localServer.Refresh();

            return localServer.Databases.Contains(dbName);
        }
    }
}
