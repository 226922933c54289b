/*
 * Coordinates the list of known surveys and switching between survey databases. It registers
 * handlers for the use-survey and get-survey-list commands. It subscribes to magnetometer,
 * new-database, survey-data, restore and list-loaded events, all delivered on the UI thread with
 * weak references. A SurveyCollection, loaded lazily from its cache, is kept in step with those
 * events and written back through UpdateCache. Opening a survey stops sampling and disconnects
 * devices, prepares the database, switches the connection and runs the load command, then
 * refreshes and saves the shared ISurvey.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Events.Database;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.VO;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using Unity;
using Microsoft.SqlServer.Management.Smo;
using User = ELREVEX.Infrastructure.User;
using ELREVEX.DataAccess;
using System.Threading;
using ELREVEX.Model;
using System.Diagnostics;
using Microsoft.Data.SqlClient;
using System.Data.Common;
using ELREVEX.Infrastructure.Events.Survey;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Progress;

namespace ELREVEX.Model
{
    public class SurveyController : ISurveyController
    {
        /// <summary>
        /// Being static, this throttle timestamp for OnMagReadingReceived is shared by every
        /// controller instance.
        /// </summary>
        static DateTime LastSurveyCacheUpdate = DateTime.MinValue;
        protected IUnityContainer _container;
        protected IEventAggregator EventAggregator;
        protected ISurvey Survey;

        protected IDataAccessController _dataAccessController;
        public IMag Mag { get; }
        public IGuideLine GuideLine { get; }
        public IGPS Gps { get; private set; }

        DataTable _availableServers;
        SurveyCollection _surveyCollection;

        public SurveyController(IUnityContainer container, 
            IEventAggregator eventAggregator, ISurvey survey, IMag mag,
            IGuideLine guideLine, IGPS gps, IDataAccessController dataAccessController)
        {
            _container = container;
            EventAggregator = eventAggregator;
            Survey = survey;
            Mag = mag;
            Gps = gps;
            _dataAccessController = dataAccessController;
            GuideLine = guideLine;
            RegisterCommands();
            // The final false makes these weak subscriptions, so Prism's references do not keep
            // the controller alive.
            EventAggregator.GetEvent<MagReadingReceivedEvent>().Subscribe(OnMagReadingReceived, ThreadOption.UIThread, false);
            EventAggregator.GetEvent<NewDatabaseEvent>().Subscribe(OnNewDatabase, ThreadOption.UIThread, false);
            EventAggregator.GetEvent<SurveyDataEvent>().Subscribe(OnSurveyDataEvent, ThreadOption.UIThread, false);
            EventAggregator.GetEvent<RestoreSurveyCompleteEvent>().Subscribe(OnRestoreSurveyCompleted, ThreadOption.UIThread, false);

            EventAggregator.GetEvent<SurveyListLoadedEvent>().Subscribe(OnSurveyListLoaded, ThreadOption.UIThread);
        }

        /// <summary>
        /// Only refreshes a collection that already exists. If SurveyCollection has not been read
        /// yet, the list in args is dropped and the collection is later loaded from the cache
        /// instead. Otherwise the cache is rewritten with the new list.
        /// </summary>
        private void OnSurveyListLoaded(SurveyListLoadedArgs args)
        {
            _surveyCollection?.Clear();
            _surveyCollection?.AddRange(args.SurveyList);
            _surveyCollection?.UpdateCache();
        }
        private void RegisterCommands()
        {
            // Use Survey Command
            SurveyCommands.UseSurveyCommand.RegisterCommand(new DelegateCommand<DatabaseProgressCommandArgs>(UseSurvey));
            // Get Survey List
            SurveyCommands.GetSurveyListCommand.RegisterCommand(new DelegateCommand<GetSurveyListArgs>(GetSurveys));
        }


        ~SurveyController()
        {
            // Going through the property loads the collection from the cache first if it was never
            // loaded, and then writes it back.
            SurveyCollection?.UpdateCache();
        }

        public EnumerableRowCollection AvailableServers
        {
            get
            {
                if (_availableServers == null)
                {
                    // The true argument limits enumeration to local instances. The first result is
                    // kept for the life of the controller, so servers started later are not
                    // listed.
                    _availableServers = SmoApplication.EnumAvailableSqlServers(true);
                }
                return _availableServers.AsEnumerable();
            }
        }

        private void OnRestoreSurveyCompleted(SurveyVO svo)
        {
            // Restored surveys use InsertDistinct, whereas OnNewDatabase uses plain Add.
            SurveyCollection.InsertDistinct(svo);
        }

        public SurveyCollection SurveyCollection
        {
            get
            {
                if (_surveyCollection == null)
                {
                    _surveyCollection = SurveyCollection.LoadFromCache();
                }
                return _surveyCollection;
            }
        }

        public LaybackRecalculator LaybackRecalculator { get; private set; }

        public bool RelocateSurveysRequired()
        {
            bool retValue = false;
            try
            {
                // Any exception during the check is written to the console and reported as false,
                // meaning no relocation is required.
                retValue = ELREVEX.DataAccess.Legacy.LegacySurveyConverter.IsMoveSurveysRequired();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            return retValue;
        }

        private void GetSurveys(GetSurveyListArgs args)
        {
            DatabaseCommands.GetSurveysCommand.Execute(args);
        }

        private void UseSurvey(DatabaseProgressCommandArgs args)
        {
            var progress = args.Progress;
            try
            {
                UseSurvey(args.DatabaseName, args.Progress, args.CancellationToken);
                // Completed is reported whenever the inner UseSurvey returns, including its early
                // returns for an empty name or a failed preparation. Only cancellation, which the
                // inner catch filter lets through, becomes the Cancelled report below.
                progress.Report(new ProgressReportArgs() { Completed = true });
            }
            catch (OperationCanceledException)
            {
                User.Tell("Loading Survey cancelled by user", false);
                progress.Report(new ProgressReportArgs() { Cancelled = true });
            }
        }
        public void UseSurvey(string databaseName, IProgress<ProgressReportArgs> progress, CancellationToken cancellationToken)
        {
            try
            {
                if (databaseName.IsNullOrEmpty())
                {
                    return;
                }
                // Invoke blocks until sampling is stopped and the proxy, GPS and repeater
                // connections are closed on the UI thread. Only after that is the database
                // prepared.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    MagCommands.StopSampling.Execute(null);
                    ProxyCommands.DisconnectAll.Execute(null);
                    GPSCommands.DisconnectCommand.Execute(null);
                    RepeaterCommands.DisconnectCommand.Execute(null);
                });
                // A false result ends the switch quietly, with the previous database name still
                // set on the connection.
                if (!DataAccessController.PrepareDatabaseForLoad(databaseName, progress, cancellationToken))
                {
                    return;
                }

                // This is the last cancellation check; the UI-thread block below does not consult
                // the token.
                cancellationToken.ThrowIfCancellationRequested();

                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Switch to database
                    BOBDBConnection.SetDatabaseName(databaseName);
                    // Load the mags, etc.
                    try
                    {
                        ModelCommands.LoadCommand.Execute(null);
                    }
                    catch (Exception e)
                    {
                        User.Tell($"Error encountered during database set up. {e.Message}", false);
                        return;
                    }

                    // Times and count are taken from the freshly loaded readings before the record
                    // is saved to the new database and broadcast.
                    Survey.UpdateSurveyDates();
                    Survey.UpdateSurvey();
                });
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                // Any non-cancellation failure is shown to the user and reported as Cancelled. The
                // wrapper that called this method then still reports Completed.
                User.Tell($"Operation Canceled during database set up. {e.Message}", false);
                progress.Report(new ProgressReportArgs() { Cancelled = true }) ;
            }
        }

        /// <summary>
        /// Returns null on cancellation, or on any other error after telling the user. Otherwise it
        /// returns the same survey object only if its DatabaseName is non-blank after creation.
        /// </summary>
        public SurveyVO CreateSurveyDatabase(SurveyVO survey, MagStructure stru, IProgress<ProgressReportArgs> progress, CancellationToken cancellationToken)
        {
            // Do it
            try
            {
                _dataAccessController.CreateNewDatabase(survey, stru, progress, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();
            }
            catch (System.OperationCanceledException)
            {
                return null;
            }
            catch (Exception e)  when (e is not OperationCanceledException)
            {
                User.Tell($"Error encountered during database creation. {e.Message}", false);
                return null;
            }

            // Report back whether new database created
            return string.IsNullOrWhiteSpace(survey.DatabaseName) ? null : survey;
        }

        /// <summary>
        /// Refuses a null survey, a blank name, or the database currently in use. Otherwise it runs
        /// the kill command and removes the entry from the cached list, returning true without
        /// checking the command's outcome.
        /// </summary>
        public bool KillSurveyDatabase(SurveyVO survey)
        {
            // Sanity checks
            if (string.IsNullOrEmpty(survey?.DatabaseName))
            {
                return false;
            }
            if (BOBDBConnection.GetDatabaseName() == survey.DatabaseName)
            {
                User.Tell("Survey is in use. Cannot delete.", MessageTypes.Error, false);
                return false;
            }
            // Get rid of the database
            DatabaseCommands.KillSurveyCommand.Execute(survey.DatabaseName);
            // Remove from Survey cache
            SurveyCollection.Remove(survey);
            // Done
            return true;
        }

        /// <summary>
        /// The event payload is ignored. The current survey is rebuilt with ToSurveyVO and replaces
        /// its entry in the list.
        /// </summary>
        public void OnSurveyDataEvent(SurveyDataEventArgs args)
        {
            UpdateSurveyCollection(Survey.ToSurveyVO());
        }

        public void OnMagReadingReceived(MagDataEventArgs args)
        {
            // Always update start/end times and mag count
            Survey.UpdateSurveyDates();

            // Minutes is the minutes component (0 to 59) of the absolute gap, not the total. For
            // example, a gap of 90 seconds gives 1 and saves, 40 seconds gives 0 and skips, and a
            // gap of exactly 1 hour also gives 0 and skips.
            if ((args.MagReading.ReadingTime-LastSurveyCacheUpdate).Duration().Minutes > 0)
            {
                Survey.UpdateSurvey();
                LastSurveyCacheUpdate = args.MagReading.ReadingTime;
                SurveyCollection.UpdateCache();
            }

        }

        public void UpdateSurveyCollection(SurveyVO svo)
        {
            // Every entry with a matching DatabaseName is replaced, not just the first. With no
            // match the list is unchanged, but the cache is still rewritten.
            for (var i = 0; i < SurveyCollection.Count; i++)
            {
                var collectionSurveyVO = SurveyCollection[i];
                if (collectionSurveyVO.DatabaseName == svo.DatabaseName)
                {
                    SurveyCollection[i] = svo;
                }
            }
            SurveyCollection.UpdateCache();
        }

        /// <summary>
        /// Opens and closes a DB connection to make sure the database is ready
        /// for query. Blocks UI thread up to timeout period if connection open
        /// fails.
        /// # NOT USED CURRENTLY # 
        /// </summary>
        /// <param name="timeoutPeriod"></param>
        /// <exception cref="Exception"></exception>
        static private void RetryConnectionOpen(TimeSpan timeoutPeriod)
        {
            using (var conn = BOBDBConnection.GetDBConnection())
            {
                var watch = new Stopwatch();
                watch.Start();
                while (conn.State != ConnectionState.Open && watch.Elapsed < timeoutPeriod)
                {
                    try
                    {
                        conn.Open();
                    }
                    catch (Exception)
                    {
                        if (watch.Elapsed >= timeoutPeriod)
                            throw;
                    }
                }
                conn.Close();
                watch.Stop();
            }
        }

        public void OnNewDatabase(SurveyVO survey)
        {
            // Adds without a duplicate check.
            SurveyCollection.Add(survey);
        }

        public void RecalcLayback(RecalcLaybackCommandArgs args)
        {
            // Need to stop the mag during this process
            Application.Current.Dispatcher.Invoke(() =>
            {
                MagCommands.StopSampling.Execute(null);
            });
            LaybackRecalculator = _container.Resolve<LaybackRecalculator>();
            LaybackRecalculator.Recalculate(args);
        }
    }
}
