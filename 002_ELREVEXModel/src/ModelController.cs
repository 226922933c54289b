/*
 * Builds a survey's models from a Unity container and connects them to Prism composite commands,
 * so UI commands reach handlers on the GPS, magnetometer, guide-line, marker, layback, survey and
 * export models. Run must be called before any command is executed, because it resolves those
 * models and only then calls RegisterCommands, which binds their methods. A shared sync master is
 * wired into the magnetometer and both GPS models during Run. Creating a new survey goes through
 * two SurveyController steps, while isCreatingNewModel is set. Loading publishes ReloadSurveyEvent
 * before and after loading each model in a fixed order, and brackets the load with a
 * LoadCompletedSafely app setting.
 */
using ELREVEX.DataAccess;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Commands.Export;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.Progress;
using ELREVEX.Infrastructure.VO;
using Prism.Commands;
using Prism.Events;
using System;
using System.Threading;
using System.Windows.Threading;
using Unity;

namespace ELREVEX.Model
{
    /// <summary>
    /// Prism-based event-driven controller for creating 
    /// and managing our various data models.
    /// </summary>
    public class ModelController
    {
        /// <summary>
        /// True only while UseNewModel is running; LoadModel reads it to decide whether to poll for
        /// the new database. If either SurveyController call in UseNewModel throws, including on
        /// cancellation, the flag is left true.
        /// </summary>
        bool isCreatingNewModel;
        /// <summary>
        /// Only this timer's Dispatcher is used, by ImportGeoTiffImage. A WPF DispatcherTimer takes
        /// the dispatcher of the thread that creates it, so imports run on the thread that
        /// constructed this controller.
        /// </summary>
        private DispatcherTimer DispatcherObject;
        /// <summary>
        /// Resolved from the container in Run, after the marker and survey models.
        /// </summary>
        private CommandHistory _commandHistory;

        /// <summary>
        /// Prism-based event-driven controller for creating 
        /// and managing our various data models.
        /// </summary>
        public ModelController(IUnityContainer container)
        {
            Container = container;
            // The constructor only stores the container and resolves the event aggregator; every
            // model property stays null until Run is called.
            EventAggregator = Container.Resolve<IEventAggregator>();
            DispatcherObject = new DispatcherTimer();
        }


        #region Properties: Containers

        /// <summary>
        /// Container used for dependency-injection (IoC). 
        /// </summary>
        protected IUnityContainer Container { get; set; }


        /// <summary>
        /// Eventing controller, used for publishing and subscribing to events.
        /// </summary>
        /// <remarks>
        /// Reference: https://community.c-sharpcorner.com/article/simple-mvvm-framework-using-prism/5#:~:text=Event-Based%20Model
        /// </remarks>
        protected IEventAggregator EventAggregator { get; set; }
        #endregion Properties: Containers




        #region Properties: Models

        /// <summary>
        /// Magnetometer device model.
        /// </summary>
        public IMag Mag { get; set; }


        /// <summary>
        /// GPS device model.
        /// </summary>
        public IGPS Gps { get; set; }


        /// <summary>
        /// FishGPS model.
        /// </summary>
        public IFishGPS FishGps { get; set; }


        /// <summary>
        /// Allows user to configure guidelines along which magnetic data is collected. Users may add guidelines via the UI.
        /// </summary>
        public IGuideLine GuideLine { get; set; }


        /// <summary>
        /// Single marker set.
        /// </summary>
        public IMarker Marker { get; set; }


        /// <summary>
        /// Marker Group model.
        /// </summary>
        public IMarkerGroup MarkerGroup { get; set; }


        /// <summary>
        /// A class which contains methods relating to the survey.
        /// </summary>
        public ISurveyController SurveyController { get; set; }


        /// <summary>
        /// Exports survey data.
        /// </summary>
        public IExportController ExportController { get; private set; }


        /// <summary>
        /// Survey model.
        /// </summary>
        public ISurvey Survey { get; set; }


        /// <summary>
        /// Base Station Device Model
        /// </summary>
        public IBaseStation BaseStation { get; set; }


        /// <summary>
        /// Layback History Model
        /// </summary>
        public ILaybackHistory LaybackHistory { get; set; }

        /// <summary>
        /// Resolved from the container in Run.
        /// </summary>
        public IMultiPortSyncMonitor MultiPortSyncMonitor { get; set; }

        /// <summary>
        /// Resolved in Run by its concrete type rather than through an interface.
        /// </summary>
        public MarkerPayloadController MarkerPayloadController { get; set; }

        #endregion Properties: Models




        #region Splash-screen Initialization
        // Code in this section deals with initialization.
        // 
        // It is typically called by BOB_Appl/App.xaml/App.cs on startup (splash screen).


        /// <summary>
        /// Called by the splash-screen (BT app) during its init process.
        /// </summary>
        public void Run()
        {
            // Get device models
            Gps = Container.Resolve<IGPS>();

            // These resolutions must come before the sync-master wiring below, which reads Mag and
            // Gps.
            FishGps = Container.Resolve<IFishGPS>();

            Mag = Container.Resolve<IMag>();

            Txcvr = Container.Resolve<ITransceiver>();

            // One sync master instance is shared: it receives the magnetometer and GPS models, and
            // both GPS models point back to it.
            var smc = Container.Resolve<ISyncMaster>();
            smc.Mag = Mag;
            smc.Gps = Gps;
            Gps.SyncMaster = smc;
            FishGps.SyncMaster = smc;


            Marker = Container.Resolve<IMarker>();

            MarkerGroup = Container.Resolve<IMarkerGroup>();

            SurveyController = Container.Resolve<ISurveyController>();

            ExportController = Container.Resolve<IExportController>();

            Survey = Container.Resolve<ISurvey>();

            GuideLine = Container.Resolve<IGuideLine>();

            BaseStation = Container.Resolve<IBaseStation>();

            LaybackHistory = Container.Resolve<ILaybackHistory>();

            MarkerPayloadController = Container.Resolve<MarkerPayloadController>();

            _commandHistory = Container.Resolve<CommandHistory>();

            MultiPortSyncMonitor = Container.Resolve<IMultiPortSyncMonitor>();

            // The resolved ISeriesController is discarded; this call only makes the container
            // supply the instance.
            Container.Resolve<ISeriesController>();
            

            // Register Commands to this VM.
            RegisterCommands();
        }
        /// <summary>
        /// Resolved in Run; LoadModel sets its Protocol from the magnetometer structure after the
        /// mag readings load.
        /// </summary>
        public ITransceiver Txcvr { get; set; }

        /// <summary>
        /// Resolve and register IModel commands to this ViewModel.
        /// </summary>
        private void RegisterCommands()
        {
            // Survey and export registration bind method groups on GuideLine, Survey,
            // SurveyController and ExportController, so those must already be resolved by Run.
            RegisterSurveyCommands();
            RegisterExportCommands();

            // LoadModel ignores its object parameter; NewModel expects NewSurveyArgs carrying
            // progress and cancellation.
            ModelCommands.LoadCommand.RegisterCommand(new DelegateCommand<object>(LoadModel));
            ModelCommands.NewCommand.RegisterCommand(new DelegateCommand<NewSurveyArgs>(NewModel));
        }

        private void RegisterExportCommands()
        {
            // Each method group captures the ExportController instance present at registration.
            // That property has a private setter and is only assigned in Run.
            ExportCommands.ExportGuideLines.RegisterCommand(new DelegateCommand<ExportObjectsArgs<GuideLineVO>>(ExportController.ExportGuideLines));
            ExportCommands.ExportTargetsCommand.RegisterCommand(new DelegateCommand<ExportObjectsArgs<TargetVO>>(ExportController.ExportTargets));
            ExportCommands.ExportMarkersCommand.RegisterCommand(new DelegateCommand<ExportObjectsArgs<MarkerVO>>(ExportController.ExportMarkers));
        }

        private void RegisterSurveyCommands()
        {
            // The undo and redo handlers unbox their parameter to CommandScopes. A null parameter
            // throws NullReferenceException, and a boxed value of another type throws
            // InvalidCastException.
            SurveyCommands.UndoLastCommand.RegisterCommand(new DelegateCommand<object>(UndoLastCommand));
            SurveyCommands.RedoLastCommand.RegisterCommand(new DelegateCommand<object>(RedoLastCommand));
            SurveyCommands.AddGuideLineCommand.RegisterCommand(new DelegateCommand<GuideLineVO>(GuideLine.Add));
            SurveyCommands.ChangeGuideLineCommand.RegisterCommand(new DelegateCommand<GuideLineVO>(GuideLine.Change));
            SurveyCommands.AddGuideGridCommand.RegisterCommand(new DelegateCommand<GuideGridArgs>(GuideLine.AddGrid));
            SurveyCommands.DeleteAllGuideLinesCommand.RegisterCommand(new DelegateCommand<object>(GuideLine.DeleteAll));
            SurveyCommands.DeleteGuideLineCommand.RegisterCommand(new DelegateCommand<GuideLineVO>(GuideLine.Delete));
            SurveyCommands.DeleteMultipleGuideLinesCommand.RegisterCommand(new DelegateCommand<GuideGridArgs>(GuideLine.DeleteMultipleGuideLines));
            SurveyCommands.DeleteGuideGridCommand.RegisterCommand(new DelegateCommand<object>(GuideLine.DeleteGrid));
            // Unlike the plain DelegateCommands, this one is built with a CommandScopes value and
            // a label. CommandScopes is the same type the undo and redo handlers take.
            SurveyCommands.ReversibleUpdateGuideGridCommand.RegisterCommand(new ReversibleUpdateCommand<GuideGridVO>(grid => GuideLine.ReplaceGrid(grid), CommandScopes.Guideline, "Edit Guide Grid"));
            SurveyCommands.DeleteGeoImagesCommand.RegisterCommand(new DelegateCommand<string>(DeleteImage));
            SurveyCommands.DeleteSurveyCommand.RegisterCommand(new DelegateCommand<SurveyVO>(Survey.DeleteSurvey));
            SurveyCommands.DownloadBackgroundImageCommand.RegisterCommand(new DelegateCommand<GeoBounds>(DownloadBackgroundImage));
            SurveyCommands.ImportImageCommand.RegisterCommand(new DelegateCommand<ImportImageArgs>(ImportGeoTiffImage));
            SurveyCommands.ExportLogCommand.RegisterCommand(new DelegateCommand<object>(ExportController.ExportLog));
            SurveyCommands.ExportVectorMagLogCommand.RegisterCommand(new DelegateCommand<object>(ExportController.ExportVectorMagLog));
            SurveyCommands.ExportVectorMagStatusLogCommand.RegisterCommand(new DelegateCommand<object>(ExportController.ExportVectorMagStatusLog));
            SurveyCommands.ExportSurveyLineListCommand.RegisterCommand(new DelegateCommand<ExportObjectsArgs<SurveyLineVO>>(ExportController.ExportSurveyLines));
            SurveyCommands.ExportSurfacePlotInput.RegisterCommand(new DelegateCommand<ExportSurfacePlotArgs>(ExportController.ExportSurfacePlotInput));
            SurveyCommands.ExportSurfacePlotDataOutput.RegisterCommand(new DelegateCommand<GeoImageExportArgs>(ExportController.ExportImageData));
            SurveyCommands.ExportAllSurfacePlotDataOutput.RegisterCommand(new DelegateCommand<GeoImageBulkExportArgs>(ExportController.ExportAllImageData));
            SurveyCommands.ExportSurfacePlotImage.RegisterCommand(new DelegateCommand<ExportGeoImageArgs>(ExportController.ExportSurfacePlotImage));
            SurveyCommands.RecalcLaybackCommand.RegisterCommand(new DelegateCommand<RecalcLaybackCommandArgs>(SurveyController.RecalcLayback));
            SurveyCommands.UpdateSurveyCommand.RegisterCommand(new DelegateCommand<SurveyVO>(Survey.UpdateSurvey));

            // Layback change commands are registered after all other survey commands.
            RegisterLaybackChangeCommands();
        }

        private void UndoLastCommand(object obj)
        {
            CommandHistory.UndoLast((CommandScopes)obj);
        }

        private void RedoLastCommand(object obj)
        {
            CommandHistory.RedoLast((CommandScopes)obj);
        }

        protected void RegisterLaybackChangeCommands()
        {
            // Add, edit and delete resolve ILaybackHistory from the container each time they
            // execute, instead of using the LaybackHistory property set in Run.
            DelegateCommand<LaybackChangeVO> addLbcCommand = new(
                vo => Container.Resolve<ILaybackHistory>().Add(vo)
            );
            SurveyCommands.AddLaybackChangeCommand.RegisterCommand(addLbcCommand);


            DelegateCommand<LaybackChangeVO> editLbcCommand = new(
                vo => Container.Resolve<ILaybackHistory>().Edit(vo)
            );
            SurveyCommands.UpdateLaybackChangeCommand.RegisterCommand(editLbcCommand);

            DelegateCommand<LaybackChangeVO> deleteLbcCommand = new(
                vo => Container.Resolve<ILaybackHistory>().Delete(vo)
            );
            SurveyCommands.DeleteLaybackChangeCommand.RegisterCommand(deleteLbcCommand);

            // This reversible update uses the LaybackHistory property and the Marker scope, not a
            // layback-specific scope.
            SurveyCommands.ReversibleUpdateLaybackChangeCommand.RegisterCommand(new ReversibleUpdateCommand<LaybackChangeVO>(lbc => LaybackHistory.Edit(lbc), CommandScopes.Marker, "Update Layback"));
        }

        private void ImportGeoTiffImage(ImportImageArgs args)
        {
            // Invoke blocks until the import finishes on the dispatcher thread. The image model is
            // resolved as a named registration, keyed by the image type's Name.
            DispatcherObject.Dispatcher.Invoke(() => Container.Resolve<IMultiGeoImageModel>(args.ImageType.Name).ImportImage(args));
        }

        private void DeleteImage(string imageName)
        {
            // The image name string is used directly as the container registration name for the
            // multi-image model.
            Container.Resolve<IMultiGeoImageModel>(imageName).DeleteAll();
        }

        private void DownloadBackgroundImage(GeoBounds givenBounds)
        {
            try
            {
                // Bounds are chosen in priority order: the caller's bounds, then bounds from GPS
                // storage, then the guide lines' bounds. For example, with null input, GetBounds
                // returning false and three guide lines, the guide-line bounds are used.
                var bounds = new GeoBounds();

                if (givenBounds != null)
                {
                    bounds = givenBounds;
                }
                else if (!DataAccess.GPSStorage.GetBounds(ref bounds))
                {
                    // This resolves the concrete GuideLine class, not IGuideLine. If there are no
                    // guide lines, bounds stay as the freshly constructed GeoBounds.
                    var gl = Container.Resolve<GuideLine>();
                    if (gl.GuideLines.Count > 0)
                    {
                        bounds = gl.Bounds;
                    }
                }

                // Only valid bounds start a download; otherwise the user is told and nothing is
                // fetched.
                if (bounds.IsValid())
                {
                    Container.Resolve<IGeoImageModel>(GeoImageTypes.Background.Name).DownloadImage(bounds);
                }
                else
                {
                    User.Tell("Cannot determine region for image. Check values or import guide lines to set survey bounds.", false);
                }

            }
            catch (Exception ex)
            {
                // Any exception from the resolution or download is caught here and shown to the
                // user as an error message.
                User.Tell($"An error occurred when downloading background image.\n  {ex.Message}", MessageTypes.Error, false);
            }
        }

        private void NewModel(NewSurveyArgs args)
        {
            try
            {
                // Completion is reported only if UseNewModel returns normally. Cancellation is
                // reported as Cancelled. Any other exception propagates with no final progress
                // report.
                UseNewModel(args.SurveyVO, args.MagStructure, args.Progress, args.CancellationToken);
                args.Progress.Report(new ProgressReportArgs() { Completed = true });
            }
            catch (OperationCanceledException)
            {
                args.Progress.Report(new ProgressReportArgs() { Cancelled = true });
            }
        }

        public void UseNewModel(
            SurveyVO surveyVo,
            MagStructure newMagStructure,
            IProgress<ProgressReportArgs> progress,
            CancellationToken cancellationToken)
        {
            isCreatingNewModel = true;

            // A null survey gets default values. StartTime and EndTime come from two separate
            // reads of UtcNow.
            surveyVo ??= new SurveyVO()
            {
                SurveyName = "New Survey",
                StartTime = DateTime.UtcNow,
                EndTime = DateTime.UtcNow
            };

            // A null structure is replaced by a deep copy of the current magnetometer's structure,
            // so the new survey does not share that object with Mag.
            newMagStructure ??= Mag.Structure.DeepCopy();


            // Create new IModel with all default members
            SurveyController.CreateSurveyDatabase(
                surveyVo,
                newMagStructure,
                progress,
                cancellationToken);

            // DatabaseName is read only after CreateSurveyDatabase has returned, and the same
            // progress and token are passed to both steps.
            SurveyController.UseSurvey(
                surveyVo.DatabaseName,
                progress,
                cancellationToken);
            isCreatingNewModel = false;
        }

        private void Report(string msg, double percent)
        {
            // Sends a determinate, non-cancelled progress message through the view command,
            // separate from the IProgress used for new surveys.
            ViewCommands.ReportProgress.Execute(new ProgressReportArgs() { Message = msg, IsIndeterminate = false, Percent = percent, Cancelled = false });
        }

        /// <summary>
        /// Load a bob database
        /// </summary>
        private void LoadModel(object param)
        {
            if (isCreatingNewModel)
            {
                // If a new survey is still being created, this blocks for up to about fifteen
                // seconds while the database connection comes up.
                WaitForConnectionToNewDatabase();
            }

            // On a failed connection, a reload event with a null survey is published and the
            // method returns before any proxies or models are touched.
            if (!DataAccess.BOBDBConnection.TestDBConnection())
            {
                EventAggregator.GetEvent<ReloadSurveyEvent>().Publish(new ReloadSurveyEventArgs(null, true, true));
                return;
            }

            // Device proxies are disconnected before any model reloads from the database.
            ProxyCommands.DisconnectAll.Execute(null);

            Survey.IsLoaded = false;

            // The setting is written false here and true only after a full load, so an exception
            // anywhere below leaves it false.
            Utils.SaveAppSetting("LoadCompletedSafely", "false");

            //Publish Reloading event.
            EventAggregator.GetEvent<ReloadSurveyEvent>().Publish(new ReloadSurveyEventArgs(Survey.ToSurveyVO(), true, false));

            // Load stuff
            Survey.LoadSurveyUtmZoneFromDb();

            Survey.SetSurveyBounds();

            // The magnetometer loads first because the transceiver protocol is taken from its
            // structure. The device proxies are initialised only after that protocol is set.
            Report("Loading mag readings...", 10);
            Mag.Load();
            Txcvr.Protocol = Mag.Structure.TxcvrProtocol;

            Report("Initializing device proxies...", 45);
            Infrastructure.Commands.CommunicationCommands.InitDeviceProxies.Execute(null);

            Report("Loading base station readings...", 48);
            BaseStation.Load();

            Report("Loading GPS readings...", 50);
            Gps.Load();

            FishGps.Load();

            Report("Loading markers...", 60);
            GuideLine.Load();

            Marker.Load();

            LaybackHistory.Load();

            // Survey lines and targets are resolved from the container at load time rather than
            // held as properties.
            Container.Resolve<ISurveyLine>().Load();

            Container.Resolve<ITarget>().Load();

            Report("Loading background images...", 75);
            // Each image layer is resolved by its type's Name and loaded with the same type value.
            // The custom-series layer below is loaded without its own progress message.
            Container.Resolve<IMultiGeoImageModel>(GeoImageTypes.Background.Name).Load(GeoImageTypes.Background);

            Report("Loading Total field Surface Plots...", 80);
            Container.Resolve<IMultiGeoImageModel>(GeoImageTypes.Field.Name).Load(GeoImageTypes.Field);

            Report("Loading AnalyticSignal Surface Plots...", 85);
            Container.Resolve<IMultiGeoImageModel>(GeoImageTypes.Gradient.Name).Load(GeoImageTypes.Gradient);

            Report("Loading Gradient Surface Plots...", 90);
            Container.Resolve<IMultiGeoImageModel>(GeoImageTypes.PartialGradient.Name).Load(GeoImageTypes.PartialGradient);

            Container.Resolve<IMultiGeoImageModel>(GeoImageTypes.CustomSeries.Name).Load(GeoImageTypes.CustomSeries);

            Report("Loaded Gradient Surface Plots. Starting up...", 99);

            // The survey model loads last. The second reload event then carries the loaded survey
            // with both flags false.
            Survey.Load();

            EventAggregator.GetEvent<ReloadSurveyEvent>().Publish(new ReloadSurveyEventArgs(Survey.ToSurveyVO(), false, false));


            // Reached only when every load above has finished without throwing.
            Utils.SaveAppSetting("LoadCompletedSafely", "true");


            User.Tell($"Opened Survey: \"{Survey.SurveyName}\"", MessageTypes.Information, false);
        }

        private static void WaitForConnectionToNewDatabase()
        {
            // Upper bound on one-second waits.
            int poolingLimit = 15;

            // The connection is tested up to sixteen times with fifteen sleeps, blocking the
            // calling thread. For example, if it succeeds on the fourth test, three seconds pass.
            // The method returns whether or not a connection was made, and LoadModel's own test
            // then decides.
            while (!DataAccess.BOBDBConnection.TestDBConnection() && poolingLimit > 0)
            {
                poolingLimit--;
                Thread.Sleep(1000);
            }
        }
    }

    #endregion Splash-screen Initialization
}
