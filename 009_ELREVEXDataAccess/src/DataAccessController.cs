/*
 * Runs survey-database operations against a SQL Server instance and exposes them to the rest of
 * the app as registered Prism delegate commands: listing and attaching surveys, detaching,
 * creating, deleting, backing up, restoring and preparing a database for load. Each command
 * handler unpacks its args object and calls a public or static worker overload. It then reports
 * Completed, or reports Cancelled when an OperationCanceledException arrives. SMO Server objects
 * built on the master connection handle attach, detach and drop. A container-resolved
 * BOBDbContext, re-pointed at the target database on each call, handles EF Core migrations and
 * in-place data conversions. The container, event aggregator and helper objects live in static
 * fields set by the constructor, so an instance must exist and Run must be called before any
 * command fires; outcomes are announced by publishing aggregator events.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;

using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;

using ELREVEX.DataAccess.EFCore;
using ELREVEX.DataAccess.Legacy;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using static ELREVEX.Infrastructure.Commands.DatabaseCommands;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Events.Database;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.Events.Survey;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Logging;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.Progress;
using ELREVEX.Infrastructure.VO;

using Prism.Commands;
using Prism.Events;
using Unity;

using SqlConnection = Microsoft.Data.SqlClient.SqlConnection;
using User = ELREVEX.Infrastructure.User;
using ConnectionSettings = ELREVEX.Infrastructure.ConnectionSettings;

namespace ELREVEX.DataAccess;

public class DataAccessController : IDataAccessController
{
    /// <summary>
    /// Static so the static workers (UpdateSchema, the Convert* steps, KillSurveyDatabase) can
    /// resolve contexts. It stays null until the constructor runs.
    /// </summary>
    private static IUnityContainer _container;
    private static IEventAggregator? _eventAggregator;
    private static DatabaseBackup _dbBackup;
    private static DatabaseRestore _dbRestore;
    private static DatabaseUpgrader _dbUpgrader;

    /// <summary>
    /// Resolves the backup, restore and upgrade helpers up front and stores them in the shared
    /// static fields. The last instance constructed therefore decides which objects every worker
    /// uses.
    /// </summary>
    public DataAccessController(IUnityContainer container, IEventAggregator eventAggregator)
    {
        _container = container;
        _dbBackup = _container.Resolve<DatabaseBackup>();
        _dbRestore = _container.Resolve<DatabaseRestore>();
        _dbUpgrader = _container.Resolve<DatabaseUpgrader>();

        _eventAggregator = eventAggregator;
    }

    /// <summary>
    /// Registers the command handlers first, then initialises the connection helper, then hands the
    /// container to StorageBase. Commands can fire only after this call.
    /// </summary>
    public void Run()
    {
        RegisterCommands();
        BOBDBConnection.Initialize();
        StorageBase.Container = _container;
    }

    /// <summary>
    /// The type parameter of each DelegateCommand is the argument type that senders of that
    /// composite command must pass; a handler receives that object unchanged.
    /// </summary>
    private void RegisterCommands()
    {
        BackupCommand.RegisterCommand(new DelegateCommand<DatabaseBackupSetupArgs>(Backup));
        NewCommand.RegisterCommand(new DelegateCommand<NewDatabaseSetupArgs>(CreateNewDatabase));
        KillSurveyCommand.RegisterCommand(new DelegateCommand<string>(KillSurveyDatabase));
        GetSurveysCommand.RegisterCommand(new DelegateCommand<GetSurveyListArgs>(GetSurveys));
        DetachSurveysCommand.RegisterCommand(new DelegateCommand<object>(DetachAll));
        PrepareDatabaseCommand.RegisterCommand(new DelegateCommand<DatabaseProgressCommandArgs>(PrepareDatabaseForLoad));
        RestoreAndLoadDatabaseCommand.RegisterCommand(new DelegateCommand<DatabaseRestoreSetupArgs>(RestoreAndLoad));
    }

    /// <summary>
    /// The argument is ignored. The server is refreshed before detaching so its database list is
    /// current, and again afterwards so later SMO reads no longer show the detached databases.
    /// </summary>
    private void DetachAll(object obj)
    {
        User.Tell("Detaching surveys....", false);
        Application.Current.MainWindow!.Cursor = Cursors.Wait;

        var server = GetTheServer();
        server.Refresh();

        DetachAllDatabasesInSurveyFolder(server);

        server.Refresh();
        Application.Current.MainWindow!.Cursor = Cursors.Arrow;
        User.Tell("Done detaching surveys...", false);
    }

    /// <summary>
    /// Detaches every user database except the one BOBDBConnection reports as active, so the survey
    /// in use stays attached. It walks a snapshot array copied from the live SMO collection. The
    /// four system databases are skipped by name.
    /// </summary>
    private static void DetachAllDatabasesInSurveyFolder(Server theServer)
    {
        var systemDbNames = new[] { "master", "msdb", "tempdb", "model" };
        var activeDatabaseName = BOBDBConnection.GetDatabaseName();
        var detachFailed = new List<Database>();

        var databases = new Database[theServer.Databases.Count];
        theServer.Databases.CopyTo(databases, 0);

        for (var i = 0; i < databases.Length; i++)
        {
            var database = databases[i];

            if (systemDbNames.Contains(database.Name))
                continue;

            // A failed detach does not stop the loop; the database is recorded and counted. If two
            // of five fail, the user sees "Could not detach 2 databases" and never sees the
            // all-detached message. The skipped active database is not counted as a failure.
            try
            {
                if (database.Name != activeDatabaseName)
                {
                    theServer.DetachDatabase(database.Name, false);
                }
            }
            catch (Exception)
            {
                detachFailed.Add(database);
            }
        }

        if (detachFailed.Count > 0)
        {
            User.Tell($"Could not detach {detachFailed.Count} databases", false);
            return;
        }

        User.Tell("All databases detached.", false);
    }

    /// <summary>
    /// Command entry point for the survey list. Cancellation becomes a Cancelled report plus a user
    /// message, and a normal return becomes Completed.
    /// </summary>
    private void GetSurveys(GetSurveyListArgs args)
    {
        var progress = args.Progress!;
        try
        {
            GetSurveys(args.MoveLegacySurveys, args.Progress!, args.CancellationToken);
            progress.Report(new ProgressReportArgs { Completed = true });
        }
        catch (OperationCanceledException)
        {
            progress.Report(new ProgressReportArgs { Cancelled = true });
            User.Tell("Loading Survey list cancelled by user", false);
        }
    }

    /// <summary>
    /// Builds the survey list in four steps: optionally move legacy surveys, attach and filter the
    /// databases on the server, read a SurveyVO from each valid one, then publish the list.
    /// Per-database read errors only raise a warning and the loop moves on. The finally block
    /// always disconnects and publishes. An error or a cancellation therefore still publishes
    /// whatever was collected, possibly an empty list, before a cancellation propagates to the
    /// handler.
    /// </summary>
    public void GetSurveys(bool moveLegacySurveys, IProgress<ProgressReportArgs> progress, CancellationToken token)
    {
        var surveyList = new List<SurveyVO>();

        if (moveLegacySurveys)
        {
            // The two converted flags are set only if the move returns without throwing, so a
            // failed or cancelled move leaves them as they were.
            LegacySurveyConverter.MoveSurveyDatabases(progress, token);
            LegacyConnectionSettings.ConvertedToLocalDB = true;
            LegacyConnectionSettings.ConvertedTo2019Instance = true;
        }

        progress.Report(new ProgressReportArgs { IsIndeterminate = true, Message = "Locating surveys" });
        var theServer = GetTheServer();
        try
        {
            theServer.ConnectionContext.Connect();
            var validDatabases = GetValidSurveyDatabases(ref theServer, progress, token);

            var surveyStorage = _container.Resolve<SurveyStorage>();

            var stopwatch = new Stopwatch();
            stopwatch.Start();
            progress.Report(new ProgressReportArgs { IsIndeterminate = true, Message = $"Found {validDatabases.Count} surveys"});
            for (var i = 0; i < validDatabases.Count; i++)
            {
                var db = validDatabases[i];
                // Cancellation is checked once per database, so a cancel takes effect between
                // reads rather than during one.
                token.ThrowIfCancellationRequested();

                if (db.Name == BOBDBConnection.NullDatabaseName) continue;
                try
                {
                    var surveyVO = surveyStorage.ReadSurveyVO(db.Name);
                    // A database that yields no SurveyVO is left out silently and gets no progress
                    // message.
                    if (surveyVO != null)
                    {
                        progress.Report(new ProgressReportArgs { IsIndeterminate = true, Message = $"Loading {surveyVO.SurveyName} ({i + 1} of {validDatabases.Count})" });
                        surveyList.Add(surveyVO);
                    }
                }
                catch (Exception e)
                {
                    User.Tell("Could not access a survey database.\n" + e.Message, MessageTypes.Warning, false);
                }
            }

            stopwatch.Stop();
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            // Any failure other than cancellation, such as a failed Connect or attach pass, shows
            // a blocking error box. Control then falls through to the finally block, which still
            // publishes the list.
            MessageBox.Show("Check SQL Server. Could not load valid survey databases list.\n" + e.Message, "Error loading survey list", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            theServer.ConnectionContext.Disconnect();
            // Drops the pooled connections opened while reading each survey database, so no pooled
            // connection to those databases remains after listing.
            SqlConnection.ClearAllPools(); 

            _eventAggregator!.GetEvent<SurveyListLoadedEvent>().Publish(new SurveyListLoadedArgs { SurveyList = surveyList });
        }
    }

    /// <summary>
    /// Wraps the master connection in an SMO Server without opening it. Callers decide when to
    /// connect and are responsible for disconnecting.
    /// </summary>
    private static Server GetTheServer()
    {
        var masterCon =  BOBDBConnection.GetMasterDBConnection()!;
        return new Server(new ServerConnection(masterCon));
    }

    /// <summary>
    /// Returns only databases that look like current surveys. First it attaches any .mdf in the
    /// survey folder that is not yet on the server, then takes a fresh snapshot. For each
    /// accessible, non-system, non-null database it reads the database-level (class=0) extended
    /// properties Application and SchemaVersion. A database is kept only when Application contains
    /// "BOB" and SchemaVersion is at or above the minimum. With the default minimum of 32, version
    /// "31" is rejected and "40" is accepted. A missing property leaves its flag false.
    /// </summary>
    private List<Database> GetValidSurveyDatabases(ref Server theServer,
                                                   IProgress<ProgressReportArgs> progress, 
                                                   CancellationToken token)
    {
        var stopwatch = new Stopwatch();

        // Tries to attach any unattached databases based on file system
        var allDatabases = new Database[theServer.Databases.Count];
        theServer.Databases.CopyTo(allDatabases, 0);
        AttachUnattachedDatabasesInSurveyFolder(ref theServer, allDatabases, progress, token);
        // The refresh is needed so that databases just attached appear in the new snapshot taken
        // below.
        theServer.Databases.Refresh();
        allDatabases = new Database[theServer.Databases.Count];
        theServer.Databases.CopyTo(allDatabases, 0);

        // The minimum comes from app settings and defaults to 32. A non-numeric setting makes
        // int.Parse throw out of this method, ending in GetSurveys' error box.
        var minSchemaVersion = int.Parse(Utils.SafeGetAppSetting("MinimumSchemaVersion", "32"));

        var validDatabases = new List<Database>();
        foreach (var db in allDatabases)
        {
            try
            {
                // These properties can throw for a database in a bad state, so the check sits in
                // its own try. Such a database is reported and skipped.
                if (!db.IsAccessible || db.IsSystemObject || db.Name == BOBDBConnection.NullDatabaseName) continue;
            }
            catch (Exception e)
            {
                User.Tell("Couldn't access database " + e.Message, false);
                continue;
            }

            progress.Report(new ProgressReportArgs { IsIndeterminate = true, Message = "Attaching " + db.Name + "..."});

            stopwatch.Restart();
            var SQLext = "SELECT name, value " +
                         "FROM sys.extended_properties " +
                         "WHERE class=0 " +
                         "AND ((name = 'Application') OR " +
                         "(name = 'SchemaVersion'))";

            try
            {
                var bobSurvey = false;
                var properSchema = false;

                // Reuses the master connection's credentials but targets this database on the
                // server SMO is connected to, with encryption turned off.
                var connectionStringBuilder = new SqlConnectionStringBuilder(ConnectionSettings.MasterConnectionString)
                                              {
                                                  DataSource = theServer.Name,
                                                  InitialCatalog = db.Name,
                                                  Encrypt = false
                                              };

                using (var con = new SqlConnection(connectionStringBuilder.ConnectionString))
                {
                    // Each returned row sets at most one flag, so both rows must be read before
                    // the database can qualify.
                    var reader = SQLUtils.ExecuteQuery(SQLext, con);
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            var property = reader.GetString(0);
                            var propertyData = reader.GetString(1);

                            if (property == "Application" && propertyData.Contains("BOB")) bobSurvey = true;
                            // A non-numeric SchemaVersion makes int.Parse throw. The outer catch
                            // logs it and the database is excluded.
                            if (property == "SchemaVersion" && int.Parse(propertyData) >= minSchemaVersion) properSchema = true;
                        }
                    }
                }


                if (bobSurvey && properSchema)
                {
                    validDatabases.Add(db);
                    progress.Report(new ProgressReportArgs { IsIndeterminate = true, Message = "Attached " + db.Name + "..." });
                }
            }
            catch (Exception e)
            {
                Logger.WriteLine("Exception reading extended props. " + e.Message, LogCategory.Error);
            }
        }

        return validDatabases;
    }

    /// <summary>
    /// Lists *.mdf files in the survey folder and strips the four-character extension, so
    /// "Site1.mdf" becomes "Site1". It drops names already on the server using an ordinal,
    /// case-sensitive comparison, then drops system names. Each remaining name is attached from
    /// "&lt;name&gt;.mdf" plus "&lt;name&gt;_Log.ldf". A failed attach is reported to the user and
    /// the loop continues with the next file.
    /// </summary>
    private static void AttachUnattachedDatabasesInSurveyFolder(ref Server theServer,
                                                                Database[] databases,
                                                                IProgress<ProgressReportArgs> progress, 
                                                                CancellationToken token)
    {
        var cnt = 0;
        var sw = new Stopwatch();
        sw.Start();
        // A trailing backslash is added so that plain concatenation below forms full file paths.
        var surveyFolder = AppPath.GetSurveyDatabaseFolder() + "\\";
        var folder = new DirectoryInfo(surveyFolder);

        var fileDatabases = (from f in folder.GetFiles("*.mdf")
                             select f.Name.Remove(f.Name.Length - 4, 4)).ToList();

        fileDatabases = fileDatabases.Where(fn => databases.All(db => db.Name != fn)).ToList();
        progress.Report(new ProgressReportArgs(){IsIndeterminate = true, Message = $"Loading {fileDatabases.Count} surveys from survey folder"});

        // Except uses the default case-sensitive comparer, so only exact matches with the system
        // names are excluded.
        foreach (var db in fileDatabases.Except(systemDbNames))
        {
            progress.Report(new ProgressReportArgs() { IsIndeterminate = true, Message = "Loading " + db + "..." });


            var filename = db;
            try
            {
                theServer.AttachDatabase(filename, new StringCollection { surveyFolder + filename + ".mdf", surveyFolder + filename + "_Log.ldf" });
                cnt++;
            }
            catch (Exception e)
            {
                User.Tell("Couldn't load database " + filename + " : " + e.Message, MessageTypes.Error, false);
            }
        }
        sw.Stop();
    }

    /// <summary>
    /// Command entry point for creating a database. A cancellation reports Cancelled; a normal
    /// return reports Completed.
    /// </summary>
    private void CreateNewDatabase(NewDatabaseSetupArgs args)
    {
        var progress = args.Progress!;
        try
        {
            CreateNewDatabase(args.Survey!, args.MagStructure, args.Progress!, args.CancellationToken);
            progress.Report(new ProgressReportArgs { Completed = true });
        }
        catch (OperationCanceledException)
        {
            progress.Report(new ProgressReportArgs { Cancelled = true });
        }
    }

    /// <summary>
    /// Creates a new survey database. A null survey is replaced by a default named "New Survey"
    /// with both times set to now (UTC). The database gets a fresh timestamped name, and any
    /// database already using that name is dropped. InitNewDatabase then migrates and seeds it, and
    /// NewDatabaseEvent is published with the survey. Non-cancellation errors are reported to the
    /// user as Cancelled and are not rethrown.
    /// </summary>
    public void CreateNewDatabase(SurveyVO? survey, MagStructure stru, IProgress<ProgressReportArgs> progress, CancellationToken token)
    {
        try 
        {
            token.ThrowIfCancellationRequested();
            progress.Report(new ProgressReportArgs{Message = "Creating new database...", IsIndeterminate = true});

            if (survey == null)
            {
                survey = new SurveyVO{SurveyName = "New Survey", StartTime = DateTime.UtcNow, EndTime = DateTime.UtcNow};
            }

            // Always overwrites DatabaseName on the survey object it was given. The name is BOB_
            // followed by 17 digits of UTC time, from year down to milliseconds, so two calls in
            // the same millisecond would collide.
            survey.DatabaseName = $"BOB_{DateTime.UtcNow:yyyyMMddHHmmssfff}";

            var theMasterCon = BOBDBConnection.GetMasterDBConnection()!;
            try
            {
                // The master connection is opened explicitly here and disposed in the finally
                // block below, whether or not creation succeeds.
                theMasterCon.Open();
                var theServer = new Server(new ServerConnection(theMasterCon));

                token.ThrowIfCancellationRequested();

                progress.Report(new ProgressReportArgs { Message = "Connection to server successful...", IsIndeterminate = true });
                if (theServer.Databases.Contains(survey.DatabaseName))
                {
                    progress.Report(new ProgressReportArgs { Message = "Conflicting database found, removing..."});
                    theServer.KillDatabase(survey.DatabaseName);
                    progress.Report(new ProgressReportArgs { Message = "Existing database instance removed..."});
                }
                InitNewDatabase(survey, stru, progress, token);

                theServer.Refresh();
                theServer.Databases.Refresh(true);

                _eventAggregator!.GetEvent<NewDatabaseEvent>().Publish(survey);

                progress.Report(new ProgressReportArgs { Message = "Loading survey database ...", IsIndeterminate = true });
            }
            finally
            {
                theMasterCon?.Dispose();
            }
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            User.Tell("Error encountered while creating new database. \r\n " + e.Message, false);
            progress.Report(new ProgressReportArgs { Cancelled = true });
        }
    }

    /// <summary>
    /// Points a resolved context at the new database's connection string. Migrate creates the
    /// database and applies every migration; extended properties are added next. It then adds the
    /// Survey row and structure and saves, adds the user-markers group and saves, and adds the
    /// layback group if absent and saves again. Errors other than cancellation are reported and
    /// rethrown, so CreateNewDatabase's catch also runs.
    /// </summary>
    private void InitNewDatabase(SurveyVO survey, MagStructure magStructure, IProgress<ProgressReportArgs> progress, CancellationToken token)
    {
        var connectionString = BOBDBConnection.GetNewDatabaseConnectionString(survey.DatabaseName);

        var db = _container.Resolve<BOBDbContext>();
        try
        {
            token.ThrowIfCancellationRequested();

            // An empty connection string is rejected before the context is touched, so Migrate
            // never runs against a default connection.
            if (connectionString.IsNullOrEmpty())
            {
                throw new ArgumentException("Connection string is null");
            }

            db.Database.SetConnectionString(connectionString);
            
            // Must come before any entity access, because the tables exist only after migrations
            // run.
            db.Database.Migrate();
            token.ThrowIfCancellationRequested();
            db.Database.CreateExtendedProperties();

            db.Survey.Add(new EFCore.Survey()
            {
                SurveyName = survey.SurveyName, 
                Location = survey.Location,
                StartDate = survey.StartTime,
                EndDate = survey.EndTime,
                Surveyor = survey.Surveyor,
                Notes = survey.Notes,
            });

            var structure = db.Structure.FirstOrDefault();
            if (structure == null)
            {
                db.Structure.Add(magStructure);
            }
            else
            {
                structure = magStructure;
                db.Entry(structure).State = EntityState.Modified;
            }

            // Persists the survey and structure before the marker groups are added.
            db.SaveChanges();

            db.MarkerGroup.Add(new EFCore.MarkerGroup
            {
                MarkerGroupName = MarkerGroupVO.UserMarkersGroupName,
                IsUserEditable = 0,
                MarkerGroupColor = System.Windows.Media.Colors.Blue.ToInt64()
            });
            db.SaveChanges();

            // Queries the database, which after the previous save holds every row added so far, so
            // a layback group is added only when none with that name is present.
            if (db.MarkerGroup
                .FirstOrDefault(mg => mg.MarkerGroupName == MarkerGroupVO.LaybackMarkerGroupName) == null)
            {
                db.MarkerGroup.Add(new MarkerGroup
                {
                    MarkerGroupName = MarkerGroupVO.LaybackMarkerGroupName,
                    IsUserEditable = 0,
                    MarkerGroupColor = System.Windows.Media.Colors.Yellow.ToInt64()
                });
            }

            db.SaveChanges();

            token.ThrowIfCancellationRequested();
            // Creation reports itself as half done; the caller's "Loading survey database" message
            // follows.
            progress.Report(new ProgressReportArgs { Message = "Database created...", Percent = 50 });
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            User.Tell("Error during database set up: " + e.Message, false);
            progress.Report(new ProgressReportArgs { Cancelled = true });
            throw;
        }
    }

    /// <summary>
    /// Command entry point for backup. A cancellation reports Cancelled; a normal return reports
    /// Completed.
    /// </summary>
    private void Backup(DatabaseBackupSetupArgs args)
    {
        var progress = args.Progress!;
        try
        {
            Backup(args.SurveyList!, args.BackupFilePath!, args.Progress!, args.CancellationToken);
            progress.Report(new ProgressReportArgs { Completed = true });
        }
        catch (OperationCanceledException)
        {
            progress.Report(new ProgressReportArgs { Cancelled = true });
        }
    }

    /// <summary>
    /// Replaces the shared backup helper with a new instance, then backs up each survey in list
    /// order to the same path. Cancellation is checked between surveys. Because the loop sits
    /// inside the try, one failed survey stops the rest; the error is told to the user and reported
    /// as Cancelled.
    /// </summary>
    public void Backup(List<SurveyVO> surveyList,
                        string backupFilePath,
                        IProgress<ProgressReportArgs> progress, 
                        CancellationToken cancellationToken)
    {
        try
        {
            _dbBackup = new DatabaseBackup();
            foreach (var survey in surveyList)
            {
                cancellationToken.ThrowIfCancellationRequested();
                _dbBackup.Backup(survey, backupFilePath, progress, cancellationToken);
            }
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            User.Tell("Error encountered during database backup " + e.Message, false);
            progress.Report(new ProgressReportArgs{Cancelled = true});
        }
    }

    /// <summary>
    /// Restores a survey, then loads it. If Restore returns a name, the survey's VO is read and
    /// RestoreSurveyCompleteEvent is published. UseSurveyCommand then runs with the same progress
    /// and token. Any failure is logged and reported as Cancelled. Restore's own catch has already
    /// told the user before rethrowing.
    /// </summary>
    private void RestoreAndLoad(DatabaseRestoreSetupArgs args)
    {
        var progress = args.Progress!;
        try
        {
            var dbName = Restore(args.RestoreArgs!, args.Progress!, args.CancellationToken);

            if (!dbName.IsNullOrEmpty())
            {
                args.CancellationToken.ThrowIfCancellationRequested();
                // Reads by the shared helper's DatabaseName, which is the same value Restore just
                // returned in dbName.
                var surveyVO = _container.Resolve<SurveyStorage>().ReadSurveyVO(_dbRestore.DatabaseName);
                _eventAggregator!.GetEvent<RestoreSurveyCompleteEvent>().Publish(surveyVO!);
                SurveyCommands.UseSurveyCommand.Execute(new DatabaseProgressCommandArgs
                {
                    DatabaseName = dbName,
                    CancellationToken = args.CancellationToken,
                    Progress = args.Progress
                });
            }


            progress.Report(new ProgressReportArgs { Completed = true });
        }
        catch (OperationCanceledException)
        {
            progress.Report(new ProgressReportArgs { Cancelled = true });
        }
        catch (Exception e)
        {
            Logger.WriteLine("Restore and load failed. " + e.Message, LogCategory.Error);
            progress.Report(new ProgressReportArgs { Cancelled = true });
        }

    }

    /// <summary>
    /// The destination name is stored on the shared static restore helper before restoring and read
    /// back afterwards. Overlapping restores would share that one field. Errors are told to the
    /// user, reported as Cancelled and rethrown.
    /// </summary>
    public string Restore(DatabaseRestoreArgs args, IProgress<ProgressReportArgs> progress, CancellationToken cancellationToken)
    {
        try
        {
            _dbRestore.DatabaseName = args.DestinationDatabaseName;
            _dbRestore.RestoreDatabase(args, progress, cancellationToken);
            return _dbRestore.DatabaseName;
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            User.Tell("Error encountered during database restore " + e.Message, false);
            progress.Report(new ProgressReportArgs { Cancelled = true });
            throw;
        }
    }

    /// <summary>
    /// Drops a survey database by name. Active sessions are killed first so the drop is not blocked
    /// by open connections. If the connection cannot be opened, the user is told and nothing is
    /// dropped; a failed drop is only shown in a message box.
    /// </summary>
    private static void KillSurveyDatabase(string databaseName)
    {
        var theMasterCon = BOBDBConnection.GetMasterDBConnection()!;
        var theServer = new Server(new ServerConnection(theMasterCon));

        theServer.ConnectionContext.Connect();
        if (!theServer.ConnectionContext.IsOpen)
        {
            System.Windows.MessageBox.Show("Could not connect to server. \nCheck SQL Server.");
            return;
        }

        // The SMO indexer yields null for an unknown name, so a missing database is a silent
        // no-op.
        if (theServer.Databases[databaseName] != null)
        {
            try
            {
                theServer.KillAllProcesses(databaseName);
                theServer.KillDatabase(databaseName);
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("Failed to delete database " + databaseName);
            }
        }
    }

    /// <summary>
    /// Command entry point for preparing a database for load. A cancellation reports Cancelled;
    /// otherwise it reports Completed.
    /// </summary>
    private void PrepareDatabaseForLoad(DatabaseProgressCommandArgs args)
    {
        var databaseName = args.DatabaseName;
        var progress = args.Progress!;
        var cancellationToken = args.CancellationToken;

        try
        {
            PrepareDatabaseForLoad(databaseName, progress, cancellationToken);
            progress.Report(new ProgressReportArgs { Completed = true });
        }
        catch (OperationCanceledException)
        {
            progress.Report(new ProgressReportArgs { Cancelled = true });
        }
    }

    /// <summary>
    /// Rejects a null or empty name, then runs the full update pipeline on that database's
    /// connection string. It returns true on success. Other errors are told to the user, reported
    /// as Cancelled and return false; cancellation propagates to the caller.
    /// </summary>
    public static bool PrepareDatabaseForLoad(string databaseName,
                                              IProgress<ProgressReportArgs> progress,
                                              CancellationToken cancellationToken)
    {
        try
        {
            if (string.IsNullOrEmpty(databaseName)) throw new ArgumentException("Database Name is null or empty");

            cancellationToken.ThrowIfCancellationRequested();

            progress.Report(new ProgressReportArgs
            {
                Message = $"Preparing {databaseName} database...",
                IsIndeterminate = true
            });

            UpdateDatabase(BOBDBConnection.GetDatabaseConnectionString(databaseName, false), cancellationToken, progress);

            return true;
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            User.Tell($"Error encountered preparing database " + e.Message, false);
            progress.Report(new ProgressReportArgs { Cancelled = true });
            return false;
        }
    }

    /// <summary>
    /// Runs the upgrade steps in a fixed order, and each step resolves its own context. Schema
    /// upgrade and EF migrations come first so later steps see current tables. ConvertMagStructure
    /// may create the Structure row that the IMU and legacy-reading steps need. Any exception stops
    /// the remaining steps.
    /// </summary>
    private static void UpdateDatabase(string? connectionString,
                                              CancellationToken cancellationToken,
                                              IProgress<ProgressReportArgs> progress)
    {
        UpdateSchema(connectionString, cancellationToken, progress);

        ApplyPendingMigrations(connectionString, cancellationToken, progress);

        ConvertMagStructure(connectionString, cancellationToken, progress);

        ConvertSynapseIMUtoTilt(connectionString, cancellationToken, progress);

        ConvertLegacyEntities(connectionString, cancellationToken, progress);

        ConvertLegacySurfacePlotArgs(connectionString, cancellationToken);
    }

    /// <summary>
    /// A null or empty connection string leaves the context on its default connection. If no schema
    /// update is needed it returns at once. Otherwise the upgrader runs from the current schema
    /// number, and a false result reports Cancel and throws. Errors are written to the console and
    /// rethrown.
    /// </summary>
    private static void UpdateSchema(string? connectionString, CancellationToken cancellationToken,
                                     IProgress<ProgressReportArgs> progress)
    {
        try
        {
            var db = _container.Resolve<BOBDbContext>();
            if (!string.IsNullOrEmpty(connectionString))
            {
                db.Database.SetConnectionString(connectionString);
            }

            cancellationToken.ThrowIfCancellationRequested();

            if (!db.RequiresSchemaUpdate())
            {
                return;
            }

            cancellationToken.ThrowIfCancellationRequested();

            var dbUpgrader = _container.Resolve<DatabaseUpgrader>();
            dbUpgrader.ConnectionString = db.Database.GetConnectionString()!;
            if (!dbUpgrader.UpgradeDatabase(db.GetSchemaNumber()))
            {
                progress.Report(ProgressReportArgs.Cancel);
                throw new Exception("Error updating survey");
            }
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Console.WriteLine(e);
            throw;
        }
    }

    /// <summary>
    /// Returns early when no migrations are pending. Otherwise it applies them one target at a time
    /// in order, so progress can show each step: with 3 pending it reports 1/3, 2/3 and 3/3.
    /// Cancellation is checked before each migration.
    /// </summary>
    private static void ApplyPendingMigrations(string? connectionString, CancellationToken cancellationToken,
                                               IProgress<ProgressReportArgs> progress)
    {
        var db = _container.Resolve<BOBDbContext>();
        if (!string.IsNullOrEmpty(connectionString))
        {
            db.Database.SetConnectionString(connectionString);
        }

        cancellationToken.ThrowIfCancellationRequested();

        if (!db.Database.GetPendingMigrations().Any())
        {
            return;
        }

        var pendingMigrations = db.Database.GetPendingMigrations().ToList();
        var migrator = db.GetService<Microsoft.EntityFrameworkCore.Migrations.IMigrator>();

        cancellationToken.ThrowIfCancellationRequested();

        // Updates the database-level Application property before migrating; the value written
        // still contains "BOB", which GetValidSurveyDatabases requires. sp_updateextendedproperty
        // fails when the property does not already exist, and in that case no migration runs.
        db.Database.ExecuteSqlRaw("EXEC sys.sp_updateextendedproperty @name=N'Application', @value=N'BOB 2024'");

        for (var i = 0; i < pendingMigrations.Count; i++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            migrator.Migrate(pendingMigrations[i]);
            progress.Report(new ProgressReportArgs
            {
                Message = $"Migrating Database - {pendingMigrations[i]}",
                Count = i + 1,
                Total = pendingMigrations.Count
            });
        }
    }

    /// <summary>
    /// Fills in a missing image type in each stored export-options XML. The type is parsed from the
    /// image's ImageType name column and written back. All changes go out in one SaveChanges at the
    /// end, so a cancellation before it keeps none of them.
    /// </summary>
    private static void ConvertLegacySurfacePlotArgs(string? connectionString, CancellationToken cancellationToken)
    {
        var db = _container.Resolve<BOBDbContext>();
        if (!string.IsNullOrEmpty(connectionString))
        {
            db.Database.SetConnectionString(connectionString);
        }

        // The query is tracked, so changes made to image.ExportOptions inside the loop are picked
        // up by SaveChanges.
        var images = db.GeoImage.Where(gi => gi.ExportOptions != null);
        foreach (var image in images)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var args = SurfacePlotArgs.FromXml(image.ExportOptions);
            if (args.ImageType == GeoImageTypes.Unknown)
            {
                args.ImageType = GeoImageType.GetByName(image.ImageType);
                image.ExportOptions = args.ToXmlString();
            }

        }
        cancellationToken.ThrowIfCancellationRequested();
        db.SaveChanges();
    }

    /// <summary>
    /// Copies legacy mag readings into DeviceReading rows inside one transaction. It does nothing
    /// when there are no legacy rows or when device rows already number at least as many. With 5000
    /// legacy rows, 0 device rows triggers conversion and 5000 skips it. An in-between count such
    /// as 1200 is treated as a failed earlier run and throws. A mag structure must already exist.
    /// </summary>
    private static void ConvertLegacyEntities(string? connectionString, CancellationToken cancellationToken,
                                              IProgress<ProgressReportArgs> progress)
    {
        var db = _container.Resolve<BOBDbContext>();
        if (!string.IsNullOrEmpty(connectionString))
        {
            db.Database.SetConnectionString(connectionString);
        }

        // Check for legacy mag readings
        var count = db.LegacyMagReadings.Count();
        if (count == 0)
        {
            return;
        }

        var deviceReadingCount = db.DeviceReading.Count();
        if (count <= deviceReadingCount)
        {
            return;
        }

        cancellationToken.ThrowIfCancellationRequested();
        // EF Core's command timeout is in seconds, so this allows 3000 seconds per command while
        // converting; it is set back to 30 only after a successful commit.
        db.Database.SetCommandTimeout(3000);

        var progressCounter = 0;
        cancellationToken.ThrowIfCancellationRequested();
        var structure = db.Structure.FirstOrDefault();
        if (structure == null)
        {
            throw new Exception("No mag structure was found");
        }

        // Refreshes the structure's sensor list before it is passed to the per-reading converter.
        structure.UpdateSensorListFromOnlineNodes();

        cancellationToken.ThrowIfCancellationRequested();

        if (deviceReadingCount != 0)
        {
            progress.Report(new ProgressReportArgs
            {
                Message = "Previous conversion failed... Please restore this survey before continuing.",
                IsIndeterminate = true
            });
            // The one-second pause keeps the restore-first message on screen before the exception
            // ends the pipeline.
            Thread.Sleep(1000);
            throw new Exception("Partial conversion of legacy readings found");
        }

        progress.Report(new ProgressReportArgs
        {
            Message = "Converting Mag Readings",
            Count = progressCounter,
            Total = count
        });

        var transaction = db.Database.BeginTransaction();

        try
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            // Read without tracking, and ToList loads every legacy row into memory before the
            // first DeviceReading is added.
            var readings = db.LegacyMagReadings.AsNoTracking();

            foreach (var mr in readings.ToList())
            {
                cancellationToken.ThrowIfCancellationRequested();
                var dr = LegacyConverter.ConvertMagReadingToDeviceReading(structure, mr);
                db.DeviceReading.Add(dr);
                progressCounter++;

                // Progress is reported every 1000 rows.
                if (progressCounter % 1000 == 0)
                {
                    progress.Report(new ProgressReportArgs
                    {
                        Message = "Converting Mag Readings",
                        Count = progressCounter,
                        Total = count
                    });
                }

                // Saves every 10,000 rows and once more at the last row. With 25,000 rows, saves
                // happen at 10,000, 20,000 and 25,000, all inside the open transaction.
                if (progressCounter % 10000 == 0 || progressCounter == count)
                {
                    progress.Report(new ProgressReportArgs
                    {
                        Message = "Converting Mag Readings",
                        Count = progressCounter,
                        Total = count
                    });
                    db.SaveChanges();
                }
            }

            transaction.Commit();
            db.Database.SetCommandTimeout(30);
        }
        catch (Exception)
        {
            // Rollback discards every batch already saved, so a failed or cancelled run leaves no
            // device readings behind.
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Runs only when Magnetometer rows exist and no Structure row does. It parses the first
    /// magnetometer's Structure XML into a MagStructure. Each node is re-linked to the frame slot
    /// object with the same Id, and each sensor gets a back-reference to its node, so the saved
    /// graph shares those instances. It then rebuilds the sensor list and saves. A null XML column
    /// leaves the database unchanged.
    /// </summary>
    private static void ConvertMagStructure(string? connectionString, CancellationToken cancellationToken, 
                                            IProgress<ProgressReportArgs> progress)
    {
        try
        {
            var db = _container.Resolve<BOBDbContext>();
            if (!string.IsNullOrEmpty(connectionString))
            {
                db.Database.SetConnectionString(connectionString);
            }

            cancellationToken.ThrowIfCancellationRequested();

            if (!db.Magnetometer.Any() || db.Structure.Any()) return;

            var mag = db.Magnetometer.FirstOrDefault();

            if (mag?.Structure == null) return;

            cancellationToken.ThrowIfCancellationRequested();
            var structure = MagStructure.FromXElement(XElement.Parse(mag.Structure));

            foreach (var node in structure.NodeList)
            {
                // A node with no slot, or whose slot Id matches no frame slot, keeps the slot
                // object parsed for it.
                var slot = structure.Frame.Slots.FirstOrDefault(sl => sl.Id == node.Slot?.Id);
                if (slot != null)
                {
                    node.Slot = slot;
                }

                foreach (var sensor in node.Sensors)
                {
                    sensor.Node = node;
                }
            }
            structure.RebuildSensorListFromOnlineNodes();

            db.Structure.Add(structure);
            db.SaveChanges();
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Applies only to PodArray structures. Every Imu sensor becomes a Tilt sensor and gets a newly
    /// derived name. A second run finds no Imu sensors and changes nothing.
    /// </summary>
    private static void ConvertSynapseIMUtoTilt(string? connectionString, CancellationToken cancellationToken, 
                                                IProgress<ProgressReportArgs> progress)
    {
        try
        {
            var db = _container.Resolve<BOBDbContext>();
            if (!string.IsNullOrEmpty(connectionString))
            {
                db.Database.SetConnectionString(connectionString);
            }

            cancellationToken.ThrowIfCancellationRequested();

            var structure = db.Structure.FirstOrDefault();
            if (structure == null || structure.MagType != MagType.PodArray) return;

            foreach (var s in db.Sensor.Where(s => s.Type == SensorType.Imu))
            {
                s.Type = SensorType.Tilt;
                // The name is derived after the type is changed, so DeriveName sees the Tilt type.
                s.Name = s.DeriveName();
            }

            db.SaveChanges();
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Used by the folder-attach pass to keep system database files from being attached; the detach
    /// pass keeps its own copy of the same four names.
    /// </summary>
    private static string[] systemDbNames = ["master", "model", "msdb", "tempdb"];

}
