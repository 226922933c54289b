/*
 * Acts as the hub that turns application-wide view commands into dialogs, window placement,
 * selection changes, imports and exports. The constructor stores the injected services, resolves
 * the "Main" layback and registers a DelegateCommand on each ViewCommands entry, so the handlers
 * are live as soon as the container builds the controller. Run must then be called once: it checks
 * the help files, adds or removes the target list view for the current licence and subscribes to
 * licence changes. Most handlers resolve a view or model from the Unity container, show it, and
 * pass the result to SurveyCommands, DatabaseCommands, ExportCommands or the view selection model.
 * Long jobs run on Task.Run, while a modal progress dialog on the UI thread supplies the
 * cancellation token and progress sink.
 */
using ELREVEX.DebugTools.SerialPortMonitor;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Commands.Export;
using ELREVEX.Infrastructure.Export;
using ELREVEX.Infrastructure.Dialogs;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Infrastructure.Licensing;
using ELREVEX.Infrastructure.Progress;
using ELREVEX.Infrastructure.Properties;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Model.Analysis;
using ELREVEX.Model.Export;
using ELREVEX.Views.Analysis;
using ELREVEX.Views.BaseStationDataReview;
using ELREVEX.Views.Dialogs;
using ELREVEX.Views.Dialogs.Export;
using ELREVEX.Views.Dialogs.ExportMap;
using ELREVEX.Views.Dialogs.LaybackDistance;
using ELREVEX.Views.Dialogs.MagReadingImport;
using ELREVEX.Views.Dialogs.ManualTuning;
using ELREVEX.Views.Dialogs.SendDiagnostics;
using ELREVEX.Views.Dialogs.SetTime;
using ELREVEX.Views.Error;
using ELREVEX.Views.ExportLog;
using ELREVEX.Views.GPS;
using ELREVEX.Views.GPS.GetLatLon;
using ELREVEX.Views.Import;
using ELREVEX.Views.Import.Wizard;
using ELREVEX.Views.Layback;
using ELREVEX.Views.MagPlot;
using ELREVEX.Views.Preferences;
using ELREVEX.Views.SelectSurvey;
using ELREVEX.Views.Setup;
using ELREVEX.Views.SplitPlot;
using ELREVEX.Views.TargetList;
using ELREVEX.Views.TimeView;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using MenuItem = System.Windows.Controls.MenuItem;
using Prism.Unity;
using Unity;
using ELREVEX.Views.GPS.GeoPlot.GuideGrid;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Media;
using ELREVEX.Infrastructure.Logging;
using Microsoft.Win32;
using ELREVEX.Views.GPS.GeoPlot;
using System.Windows.Input;

namespace ELREVEX.Views
{
    /// <summary>
    /// One instance owns every handler registered below. Its only mutable shared state is
    /// SetupViewModel, which showSetupView writes and gotoSetupWizardPage reads straight
    /// afterwards.
    /// </summary>
    public class ViewModuleController
    {
        /// <summary>
        /// Used for the licence subscription, for the file import progress event handed to import
        /// views, and for publishing marker visibility changes.
        /// </summary>
        private IEventAggregator EventAggregator;
        private IGPS Gps;
        /// <summary>
        /// Read for sampling state, reading times and sensor structure when recalculating layback,
        /// creating markers or surveys, and reporting out-of-sequence readings.
        /// </summary>
        private IMag Mag;
        /// <summary>
        /// Receives the selection changes driven by the marker, target, survey line and duration
        /// commands. Some guide line handlers resolve IViewSelectionModel from the container
        /// instead of using this field.
        /// </summary>
        protected IViewSelectionModel ViewSelectionModel;
        /// <summary>
        /// Null until showSetupView runs for the first time. gotoSetupWizardPage calls
        /// showSetupView before GotoPage for this reason.
        /// </summary>
        private ISetupPresentationModel SetupViewModel;

        /// <summary>
        /// The constructor only stores dependencies and registers commands; it does not touch
        /// regions or subscribe to events, which Run does later.
        /// </summary>
        public ViewModuleController(IUnityContainer container, IEventAggregator eventAggregator,
            IRegionManager regionManager, IViewSelectionModel viewSelectionModel,
            ISurvey survey, ISurveyLine surveyLine, IMag mag, IGPS gps, IBaseStation baseStation, ILicence licence,
            ILaybackHistory laybackHistory, IMarkerExporter markerExporter, IMarkerGroup markerGroup,
            IMarker marker)
        {
            Container = container;
            EventAggregator = eventAggregator;
            RegionManager = regionManager;
            ViewSelectionModel = viewSelectionModel;
            Mag = mag;
            Gps = gps;
            Survey = survey;
            SurveyLine = surveyLine;
            // Resolved by the registration name "Main" rather than injected, so a registration
            // with that name must exist before this controller is built, or Resolve throws here.
            Layback = container.Resolve<ILayback>("Main");
            BaseStation = baseStation;
            Licence = licence;
            LaybackHistory = laybackHistory;
            MarkerExporter = markerExporter;
            MarkerGroup = markerGroup;
            Marker = marker;
            // Registration is the last step, after every property the handlers read has been
            // assigned.
            RegisterCommands();

        }

        /// <summary>
        /// The only settable public service. Its SurveyName is read when the vector mag export file
        /// names are built.
        /// </summary>
        public ISurvey Survey { get; set; }
        public ISurveyLine SurveyLine { get; }

        public ILayback Layback { get; }
        public IBaseStation BaseStation { get; }
        public ILicence Licence { get; }
        public ILaybackHistory LaybackHistory { get; }
        private IRegionManager RegionManager { get; set; }
        private IUnityContainer Container { get; set; }
        public IMarkerExporter MarkerExporter { get; }
        public IMarkerGroup MarkerGroup { get; }
        public IMarker Marker { get; }

        /// <summary>
        /// The order matters. The target region is filled for the licence state at startup before
        /// the subscription exists, and later licence changes re-run the same update through
        /// OnLicenseStatusChanged.
        /// </summary>
        public void Run()
        {
            Help.HelpController.NotifyIfMissingFiles();
            UpdateLicensedViews();
            SubscribeToEvents();
        }
        private void SubscribeToEvents()
        {
            EventAggregator.GetEvent<LicenseStatusChangedEvent>()
                .Subscribe(OnLicenseStatusChanged);

        }

        /// <summary>
        /// The event arguments are not inspected. Any status change causes a full re-check of the
        /// licence.
        /// </summary>
        private void OnLicenseStatusChanged(LicenseStatusChangedEventArgs args)
        {
            UpdateLicensedViews();
        }

        /// <summary>
        /// Idempotent. With the TargetMarkers permission, a target list view is added only when the
        /// region holds no view, so repeated licence events never stack views. Without it, every
        /// view is removed from the region.
        /// </summary>
        private void UpdateLicensedViews()
        {
            if (Licence.HasPermission(LicenceFeature.TargetMarkers))
            {
                //Target Region view
                if (!RegionManager.Regions["TargetRegion"].Views.Any())
                {
                    // resolve an ITargetListPresentationModel then add the view created to the TargetRegion
                    var targetModel = Container.Resolve<ITargetListPresentationModel>();
                    // The model is refreshed before its view enters the region, so the list shows
                    // current targets the first time it appears.
                    targetModel.Refresh();
                    RegionManager.Regions["TargetRegion"].Add(targetModel.View);
                }
            }
            else
            {
                // This also runs when the region is already empty, so losing the licence twice in
                // a row is harmless.
                RegionManager.Regions["TargetRegion"].RemoveAll();
            }
        }

        #region Commands crap

        /// <summary>
        /// Wires each ViewCommands entry to one handler. The generic argument of DelegateCommand
        /// fixes the parameter type the handler receives. Handlers declared with object do their
        /// own type checks with as or is.
        /// </summary>
        private void RegisterCommands()
        {

            // Dialog and database commands are registered before the selection and import
            // commands. Setup, image and export commands follow below.
            RegisterShowDialogCommands();
            RegisterDatabaseDialogs();

            ViewCommands.GotoLatLonCommand.RegisterCommand(
                new DelegateCommand<GeoPoint>(GotoLatLon));
            ViewCommands.GotoSetupWizardPage.RegisterCommand(
                new DelegateCommand<object>(gotoSetupWizardPage));

            ViewCommands.SelectAroundMarkerCommand.RegisterCommand(
                new DelegateCommand<MarkerVO>(SelectAroundMarker));

            ViewCommands.SelectAroundTimeCommand.RegisterCommand(
                new DelegateCommand<DateTime?>(CenterSelectionOnPoint));

            ViewCommands.ShowImportFileCommand.RegisterCommand(
                new DelegateCommand<string>(ShowImportFileDialog));

            ViewCommands.SelectGuideLineImportOasisFileCommand.RegisterCommand(
                new DelegateCommand<string>(SelectOasisGuideLineImportFile));
            ViewCommands.SelectGuideLineImportCsvFileCommand.RegisterCommand(
                new DelegateCommand<string>(SelectCsvGuideLineImportFile));

            ViewCommands.SelectGuideGridImportFileCommand.RegisterCommand(
                new DelegateCommand<object>(SelectGuideGridImportFile));

            ViewCommands.SelectGuideGridExportFileCommand.RegisterCommand(
                new DelegateCommand<object>(SelectGuideGridExportFile));

            ViewCommands.ImportGpsFileCommand.RegisterCommand(
                new DelegateCommand<object>(ImportGpsFile));

            ViewCommands.SelectMarkerCommand.RegisterCommand(
                new DelegateCommand<MarkerVO>(SelectMarker));

            ViewCommands.SelectMarkerGroupCommand.RegisterCommand(
                new DelegateCommand<MarkerGroupVO>(SelectMarkerGroup));

            ViewCommands.SelectSurveyLineCommand.RegisterCommand(
                new DelegateCommand<SurveyLineVO>(SelectSurveyLine));

            ViewCommands.SelectTargetCommand.RegisterCommand(
                new DelegateCommand<TargetVO>(SelectTarget));

            ViewCommands.GotoTargetCommand.RegisterCommand(
                new DelegateCommand<object>(GotoTarget));

            // Bound directly to the selection model's method, with no try/catch wrapper from this
            // class around it.
            ViewCommands.SelectGeoImageCommand.RegisterCommand(new DelegateCommand<IGeoImageModel>(
                ViewSelectionModel.SelectGeoImage));

            ViewCommands.SetMarkerGroupVisibilityCommand.RegisterCommand
                (new DelegateCommand<object>(SetMarkerGroupVisibility));

            ViewCommands.SetSelectionDurationCommand.RegisterCommand
                (new DelegateCommand<string>(SetSelectionDuration));
            // Both window layout commands place the main window and a companion window side by
            // side, and do so only while the main window is hidden.
            ViewCommands.ShowMainWindowCommand.RegisterCommand
                (new DelegateCommand<object>(showMainWindow));
            ViewCommands.ShowMainAndTerminalCommand.RegisterCommand
                (new DelegateCommand<object>(showMainAndTerminal));

            RegisterSetupCommands();

            ViewCommands.SaveImageToFileCommand.RegisterCommand(
                new DelegateCommand<IGeoImageModel>(SaveImageToFile));
            ViewCommands.RerenderImages.RegisterCommand(
                new DelegateCommand<string>(RerenderImages));
            ViewCommands.MagPlotZeroSelectedYOffsets.RegisterCommand(
                new DelegateCommand<object>(MagPlotZeroSelectedYOffsets));
            ViewCommands.ShowSettingsWindowCommand.RegisterCommand(
                new DelegateCommand(showSettingsWindow));
            ViewCommands.ResetSuppressedDialogsCommand.RegisterCommand(
                new DelegateCommand(resetSuppressedDialogs));

            ViewCommands.ShowExportMarkersDialog.RegisterCommand(
                new DelegateCommand<IEnumerable<MarkerVO>>(exportMarkers));
            ViewCommands.ExportMarkerGroupCommand.RegisterCommand(
                new DelegateCommand<MarkerGroupVO>(exportMarkerGroup));
            ViewCommands.ExportMarkerGroupsCommand.RegisterCommand(
                new DelegateCommand<IEnumerable<MarkerGroupVO>>(exportMarkerGroups));
            ViewCommands.ShowExportTargetDialog.RegisterCommand(
                new DelegateCommand<IEnumerable<TargetVO>>(showExportTargetDialog));
            ViewCommands.ShowExportGuideLinesDialog.RegisterCommand(
                new DelegateCommand<IEnumerable<GuideLineVO>>(showExportGuideLinesDialog));

            ViewCommands.ShowProgressReportDialogCommand.RegisterCommand(
                new DelegateCommand<ProgressReportSetupArgs>(ShowProgressDialog));
            // The recalculation is run behind a progress dialog. See showRecalcProgress.
            ViewCommands.LaybackRecalcWithProgress.RegisterCommand(
                new DelegateCommand<object>(showRecalcProgress));
        }

        /// <summary>
        /// A new window is resolved on each call and shown modally, centred on its owner.
        /// </summary>
        private void ShowSetMainSensorsWindow()
        {
            var dlg = Container.Resolve<Dialogs.SetMainSensorsDialog.SetMainSensorsWindow>();
            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dlg.ShowDialog();
        }

        /// <summary>
        /// Groups the backup, restore, create and progress-dialog commands used by database
        /// management screens.
        /// </summary>
        private void RegisterDatabaseDialogs()
        {
            ViewCommands.ShowBackupDatabaseDialogCommand.RegisterCommand(
                new DelegateCommand<List<SurveyVO>>(showBackupDatabaseDialog));
            ViewCommands.ShowBackupDatabaseDialogWithCancelCommand.RegisterCommand(
                new DelegateCommand<DatabaseBackupSetupArgs>(showBackupDatabaseDialogWithCancel));
            ViewCommands.ShowDatabaseRestoreDialogCommand.RegisterCommand(
                new DelegateCommand(showDatabaseRestore));
            ViewCommands.ShowDatabaseCreateDialogCommand.RegisterCommand(
                new DelegateCommand(showDatabaseCreate));
            ViewCommands.ShowDatabaseProgressDialogCommand.RegisterCommand(
                new DelegateCommand<CancellationTokenSource>(showDatabaseDialogWithCancel));
        }

        /// <summary>
        /// Asks for confirmation first. If the magnetometer is sampling, a second question asks to
        /// turn sampling off. Only an answer of false stops the flow at either step.
        /// </summary>
        private void showRecalcProgress(object args)
        {
            var dlgResult = User.Ask(Question.RecalculateLayback);
            switch (dlgResult)
            {
                case false:
                    return;
            }


            if (Mag.IsSampling)
            {
                dlgResult = User.Ask(Question.TurnSamplingOffToRecalcPosition);
                switch (dlgResult)
                {
                    case false:
                        return;
                }
            }

            // The dialog is created here so that its token and progress sink can be handed to the
            // worker before the dialog opens.
            var progressDialog = new ProgressReporterDialog
            {
                Title = "Applying Layback Changes to Survey"
            };
            // Cable length and offset are copied on the UI thread before the worker starts. The
            // recalculation uses the values as they were at confirmation, even if Layback changes
            // while it runs.
            var distance = Layback.CableLength;
            var offset = Layback.Offset;
            // The worker starts before ShowDialog, and the modal dialog keeps the UI responsive
            // while progress arrives. Cancelling the dialog signals the same token the command
            // received.
            Task.Run(() =>
            {
                SurveyCommands.RecalcLaybackCommand.Execute(
                    new RecalcLaybackCommandArgs
                    {
                        CurrentLayback = new LaybackChangeVO(DateTime.MinValue, distance, offset),
                        CancellationToken = progressDialog.CancellationTokenSource.Token,
                        Progress = progressDialog.Progress
                    });
            });
            progressDialog.ShowDialog();
        }

        /// <summary>
        /// The caller owns the progress reporting and the cancellation in args. This method only
        /// picks the folder and starts the backup, then returns without waiting for it to finish.
        /// </summary>
        private void showBackupDatabaseDialogWithCancel(DatabaseBackupSetupArgs args)
        {
            string backupFolder;
            // The last archive folder is reused only if it still exists. Otherwise the default
            // archive path is offered.
            if (Directory.Exists(AppPath.SurveyArchivePath))
            {
                backupFolder = AppPath.SurveyArchivePath;
            }
            else
            {
                backupFolder = AppPath.GetDefaultSurveyArchivePath();
            }
            var selectFolderDialog = new FolderBrowserDialog
            {
                SelectedPath = backupFolder,
                Description = "Select a location to save your backups",
                ShowNewFolderButton = true
            };
            var dlgResult = selectFolderDialog.ShowDialog();
            if (dlgResult == System.Windows.Forms.DialogResult.OK)
            {
                // The chosen folder becomes the new remembered archive path before the backup
                // starts, so the next backup starts there even if this one fails.
                AppPath.SurveyArchivePath = selectFolderDialog.SelectedPath;
            }
            else
            {
                // A cancelled folder choice is reported through the caller's progress sink as
                // Cancelled, because the caller is waiting on that sink and no backup will report
                // anything.
                args.Progress.Report(new ProgressReportArgs { Cancelled = true });
                return;
            }

            args.BackupFilePath = selectFolderDialog.SelectedPath;
            Task.Run(() =>
            {
                DatabaseCommands.BackupCommand.Execute(args);
            });

        }

        /// <summary>
        /// Self-contained variant: it picks the folder, owns its own progress dialog and blocks on
        /// it. Cancelling the folder choice simply returns, with no report, because nothing is
        /// waiting.
        /// </summary>
        private void showBackupDatabaseDialog(List<SurveyVO> surveys)
        {
            string backupFolder;
            if (Directory.Exists(AppPath.SurveyArchivePath))
            {
                backupFolder = AppPath.SurveyArchivePath;
            }
            else
            {
                backupFolder = AppPath.GetDefaultSurveyArchivePath();
            }


            var selectFolderDialog = new FolderBrowserDialog
            {
                SelectedPath = backupFolder,
                Description = "Select a location to save your backups",
                ShowNewFolderButton = true
            };
            var dlgResult = selectFolderDialog.ShowDialog();
            if (dlgResult == System.Windows.Forms.DialogResult.OK)
            {
                AppPath.SurveyArchivePath = selectFolderDialog.SelectedPath;
            }
            else
            {
                return;
            }

            var dlg = new ProgressReporterDialog
            {
                Title = "Backing up database"
            };

            // The survey list is copied into a new List, so changes to the caller's list after
            // this call do not affect the running backup.
            var args = new DatabaseBackupSetupArgs
            {
                SurveyList = new List<SurveyVO>(surveys),
                BackupFilePath = selectFolderDialog.SelectedPath,
                CancellationToken = dlg.CancellationTokenSource.Token,
                Progress = dlg.Progress
            };
            Task.Run(() =>
            {
                DatabaseCommands.BackupCommand.Execute(args);
            });

            dlg.ShowDialog();
        }

        /// <summary>
        /// Only .mms backup files are offered. Nothing happens unless the user confirms a file.
        /// </summary>
        private void showDatabaseRestore()
        {
            var openDlg = new OpenFileDialog
            {
                Title = "Backup Location",
                Filter = "Survey Backup Files (*.mms)|*.mms"
            };
            var dlgResult = openDlg.ShowDialog();
            if (dlgResult == true)
            {
                // Sampling is stopped before the restore begins, so no new readings arrive while
                // the database is replaced and reloaded.
                MagCommands.StopSampling.Execute(null);
                var reporter = new ProgressReporterDialog
                {
                    Title = "Restoring database"
                };

                // The restore and reload run on a worker. The modal reporter dialog supplies the
                // token and progress sink and stays open while the worker runs.
                Task.Run(() =>
                {
                    DatabaseCommands.RestoreAndLoadDatabaseCommand.Execute(new DatabaseRestoreSetupArgs
                    {
                        BackupFilePath = openDlg.FileName,
                        CancellationToken = reporter.CancellationTokenSource.Token,
                        Progress = reporter.Progress
                    });
                });
                reporter.ShowDialog();
            }
        }

        private void showDatabaseCreate()
        {
        }

        public void ShowProgressDialog(ProgressReportSetupArgs args)
        {
            // The dialog must be created and shown on the UI thread, because this command can be
            // executed from a worker thread. Invoke blocks the caller only until the args hold the
            // dialog's token and progress sink; the modal dialog is shown after that, so the
            // caller can report to it while it is open.
            Application.Current.Dispatcher.Invoke(() =>
            {
                var dlg = Container.Resolve<ProgressReporterDialog>();
                args.CancellationToken = dlg.CancellationTokenSource.Token;
                args.Progress = dlg.Progress;
                Application.Current.Dispatcher.BeginInvoke(new Action(() => dlg.ShowDialog()));
            });
        }

        /// <summary>
        /// Invoke is synchronous and ShowDialog is modal, so a worker that executes this command is
        /// blocked until the dialog closes. The caller owns cts and cancels the operation through
        /// it.
        /// </summary>
        private void showDatabaseDialogWithCancel(CancellationTokenSource cts = null)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var dlg = Container.Resolve<ProgressReporterDialog>();
                dlg.CancellationTokenSource = cts;
                dlg.ShowDialog();
            });
        }

        private void RegisterSetupCommands()
        {
            ViewCommands.ShowSetupViewCommand.RegisterCommand(
                new DelegateCommand<object>(showSetupView));
        }

        /// <summary>
        /// Builds a CSV-only save dialog for markers that starts in the marker export folder, with
        /// MarkerExport.csv as the default name.
        /// </summary>
        private SaveFileDialog GetExportMarkersDialog()
        {
            return new SaveFileDialog
            {
                Title = "Export File",
                Filter = "CSV Files (*.csv)|*.csv|All Files (*.*)|*.*",
                InitialDirectory = AppPath.MarkerExportFolder,
                AddExtension = true,
                DefaultExt = ".csv",
                OverwritePrompt = true,
                FileName = "MarkerExport.csv"
            };
        }

        /// <summary>
        /// Flow: the save dialog is shown, then the format is taken from the chosen file's
        /// extension, then the markers are matched by Id against a fresh copy of the marker list
        /// and exported. A wrong parameter type or a cancelled dialog returns silently. Any
        /// exception, including an unsupported extension, is caught and shown to the user.
        /// </summary>
        private void exportMarkers(object param)
        {
            var markers = param as IEnumerable<MarkerVO>;
            if (markers is null)
                return;

            IEnumerable<MarkerVO> allMarkers;
            try
            {
                // Csv is only the starting value used to build the dialog. The format that is
                // actually exported is read from the file name two steps later.
                var exportArgs = new ExportObjectsArgs<MarkerVO>
                {
                    Format = ExportFormat.Csv,
                };

                var saveDlg = BuildSaveExportFileDialog<MarkerVO>(exportArgs.Format);
                var dlgResult = saveDlg.ShowDialog();
                if (dlgResult != true)
                {
                    return;
                }

                exportArgs.FilePath = saveDlg.FileName;
                // Example: saving as "points.KML" gives ".kml" after ToLowerInvariant, so the
                // export is written as Kml even though Csv was set above.
                exportArgs.Format = GetExportFormatFromFilePath(saveDlg.FileName);

                // copy list to use as filter after export dialog closes so the markers list doesn't change
                allMarkers = Marker.CopyMarkerList().Where(x => markers.Any(m => m.Id == x.Id));

                // Markers that no longer exist in the copied list are dropped by the Id match. If
                // none remain, no file is written and no message is shown.
                if (allMarkers.Any())
                {
                    exportArgs.Objects = allMarkers.ToList();
                    MarkerExporter.Export(exportArgs);
                }
            }
            catch (Exception e)
            {
                User.Tell("An error occurred selecting markers to export.\n" + e.Message,
                    MessageTypes.Error);
            }
        }

        private ExportFormat GetExportFormatFromFilePath(string saveDlgFileName)
        {
            // The match ignores case, as Windows file names do. Only these extensions are
            // accepted, and anything else throws ArgumentException. Callers without their own try
            // let the exception propagate to the command.
            switch (Path.GetExtension(saveDlgFileName).ToLowerInvariant())
            {
                case ".csv": return ExportFormat.Csv;
                case ".gpx": return ExportFormat.Gpx;
                case ".xml": return ExportFormat.Xml;
                case ".kml": return ExportFormat.Kml;
                case ".geojson":
                case ".json": return ExportFormat.GeoJson;
                default: throw new ArgumentException("Unsupported file format");
            }
        }

        /// <summary>
        /// Selects every marker whose GroupID equals the group's ID, then reuses exportMarkers.
        /// That method matches the selection by Id against a second copy taken after its dialog
        /// closes.
        /// </summary>
        private void exportMarkerGroup(object param)
        {
            var markerGroupVo = param as MarkerGroupVO;

            if (markerGroupVo is null)
                return;

            try
            {
                // copy list to use as filter param after export dialog closes so the markers list doesn't change
                var markerList = Marker.CopyMarkerList().Where(x => x.GroupID == markerGroupVo.ID);
                exportMarkers(markerList);
            }
            catch (Exception e)
            {
                User.Tell("An error occurred selecting markers to export.\n" + e.Message,
                    MessageTypes.Error);
            }
        }

        /// <summary>
        /// Same as exportMarkerGroup but for several groups. A marker is kept when its GroupID is
        /// any of the groups' IDs. Example: groups 2 and 5 keep markers of group 2 or 5 and drop
        /// those of group 3.
        /// </summary>
        private void exportMarkerGroups(object param)
        {
            var markerGroups = param as IEnumerable<MarkerGroupVO>;

            if (markerGroups is null)
                return;

            // The Where is lazy, so the group lookup runs inside exportMarkers' try block. Only
            // the CopyMarkerList call happens here, outside any try.
            var markerList = Marker.CopyMarkerList().Where(
                x => markerGroups.Select(mg => mg.ID).Contains(x.GroupID)
                );

            exportMarkers(markerList);
        }

        /// <summary>
        /// Two modal steps. The options window sets the CSV detail level on its view model, then
        /// the save dialog picks the file. Cancelling either one stops the export.
        /// </summary>
        private void showExportTargetDialog(object param)
        {
            var targets = param as IEnumerable<TargetVO>;
            if (targets is null)
                return;

            // The targets are copied with ToList here, so later changes to the passed collection
            // do not alter what gets exported.
            var exportArgs = new ExportObjectsArgs<TargetVO>
            {
                Objects = targets.ToList(),
                Format = ExportFormat.Csv
            };

            var viewModel = new TargetExportOptionsViewModel(exportArgs);
            var optionWindow = new ExportOptionsWindow(viewModel);

            var dlgResult = optionWindow.ShowDialog();
            if (dlgResult != true)
                return;

            var saveDlg = BuildSaveExportFileDialog<TargetVO>(exportArgs.Format);
            dlgResult = saveDlg.ShowDialog();
            if (dlgResult != true)
            {
                return;
            }

            exportArgs.FilePath = saveDlg.FileName;
            exportArgs.Format = GetExportFormatFromFilePath(saveDlg.FileName);
            // The detail level is read from the options view model only after both dialogs have
            // succeeded.
            exportArgs.CsvDetailLevel = viewModel.SelectedCsvDetailLevel;
            ExportCommands.ExportTargetsCommand.Execute(exportArgs);
        }

        /// <summary>
        /// Guide lines go through the same save dialog as the other types. Because the dialog is
        /// built for GuideLineVO, it also offers XML.
        /// </summary>
        private void showExportGuideLinesDialog(object param)
        {
            var guideLineVos = param as IEnumerable<GuideLineVO>;

            if (guideLineVos is null)
                return;

            var exportArgs = new ExportObjectsArgs<GuideLineVO>
            {
                Objects = guideLineVos.ToList(),
                Format = ExportFormat.Csv
            };

            var saveDlg = BuildSaveExportFileDialog<GuideLineVO>(exportArgs.Format);
            var dlgResult = saveDlg.ShowDialog();
            if (dlgResult != true)
            {
                return;
            }

            exportArgs.FilePath = saveDlg.FileName;
            exportArgs.Format = GetExportFormatFromFilePath(saveDlg.FileName);

            ExportCommands.ExportGuideLines.Execute(exportArgs);
        }

        /// <summary>
        /// ApplicationSettingsBase.Reset restores every setting in UserSettings to its default, not
        /// only the suppression flags. Save then persists the defaults.
        /// </summary>
        private void resetSuppressedDialogs()
        {
            UserSettings.Default.Reset();
            UserSettings.Default.Save();
        }

        private void showSettingsWindow()
        {
            var view = Container.Resolve<Settings.ISettingsWindow>();
            view.Show();
        }

        /// <summary>
        /// The parameter identifies which plot asked, by reference equality with that plot's
        /// selection model. The split plot zeros its Now and Selected sub-plots together. The base
        /// station plot is checked separately, so both act if both share the model.
        /// </summary>
        private void MagPlotZeroSelectedYOffsets(object obj)
        {
            var splitPlot = Container.Resolve<ISplitPlotPresentationModel>();
            if (splitPlot.ViewSelectionModel == obj)
            {
                splitPlot.NowPlot.GraphPresentationModel.ZeroSelectedYOffsets();
                splitPlot.SelectedPlot.GraphPresentationModel.ZeroSelectedYOffsets();
            }

            var baseStation = Container.Resolve<IBaseStationMagPlotPresentationModel>();
            if (baseStation.ViewSelectionModel == obj)
            {
                baseStation.GraphPresentationModel.ZeroSelectedYOffsets();
            }
        }

        /// <summary>
        /// The image model is resolved by name, and nothing happens if the container returns null
        /// for that name.
        /// </summary>
        private void RerenderImages(string imageName)
        {
            var imageModel = Container.Resolve<IMultiGeoImageModel>(imageName);
            if (imageModel is null)
                return;

            // The images are rendered in grayscale exactly when the model has a common palette.
            // Otherwise each image is rerendered without it.
            var isGrayscale = imageModel.CommonPalette != null;

            imageModel.RerenderAll(isGrayscale);
            // The Edit notification carries no item, so listeners treat it as a change to the
            // whole model and redraw.
            imageModel.NotifyChanged(DataAction.Edit, null);
        }

        /// <summary>
        /// Known file types get a view registered under their own name, and the rest get the
        /// default view. Three types have their import command, reload handler and label set here.
        /// Any other type runs with whatever the resolved view already has.
        /// </summary>
        private void ShowImportFileDialog(string fileType)
        {
            try
            {
                IFileImportView fileImportView = FileImportProgressEventArgs.IsKnownFileType(fileType)
                    ? Container.Resolve<IFileImportView>(fileType)
                    : Container.Resolve<IFileImportView>();

                switch (fileType)
                {
                    case "Target":
                        fileImportView.ImportCommand = SurveyCommands.ImportTargetListCommand;
                        // When the import finishes, the matching model is reloaded from the
                        // container, so views bound to it show the imported rows.
                        fileImportView.Finished += (sender, evArgs) =>
                        {
                            Container.Resolve<ITarget>().Load();
                        };
                        fileImportView.ImportFileType = "Target";
                        break;

                    case "Marker":
                        fileImportView.ImportCommand = SurveyCommands.ImportMarkerListCommand;
                        fileImportView.Finished += (sender, evArgs) =>
                        {
                            Container.Resolve<IMarker>().Load();
                        };
                        fileImportView.ImportFileType = "Marker";
                        break;

                    case "Survey Line Marker":
                        fileImportView.ImportCommand = SurveyCommands.ImportSurveyLineListCommand;
                        fileImportView.Finished += (sender, evArgs) =>
                        {
                            Container.Resolve<ISurveyLine>().Load();
                        };
                        fileImportView.ImportFileType = "Survey Line Marker";
                        break;
                }

                // Every import view reports through the same shared FileImportProgressEvent.
                fileImportView.ProgressEvent = EventAggregator.GetEvent<FileImportProgressEvent>();
                fileImportView.Run();
            }
            catch (Exception e)
            {
                User.Tell("An error occurred selecting an import file.\n" + e.Message,
                    MessageTypes.Error);
            }
        }

        /// <summary>
        /// Most handlers registered here take object and check the parameter's type themselves. The
        /// typed ones, such as GeoPoint or SurveyLineVO, rely on the command passing that type.
        /// </summary>
        private void RegisterShowDialogCommands()
        {
            ViewCommands.ShowSetMainSensorsDialogCommand.RegisterCommand(
                new DelegateCommand(ShowSetMainSensorsWindow));

            ViewCommands.ShowAttitudeWindowCommand.RegisterCommand(
                new DelegateCommand<object>(showAttitudeWindow));
            ViewCommands.ShowReadingImportView.RegisterCommand(
                new DelegateCommand<ReadingImportDefinition>(showReadingImportView));

            ViewCommands.ShowGuideLineImportView.RegisterCommand(
                new DelegateCommand(showUniversalImportView_GuideLines));

            ViewCommands.ShowMagGpsImportView.RegisterCommand(
                new DelegateCommand(showUniversalImportView_MagGps));

            ViewCommands.ShowDownloadImageDialogCommand.RegisterCommand(
                new DelegateCommand<GeoBounds>(ShowDownloadImageDialog));

            ViewCommands.ShowBaseStationReviewCommand.RegisterCommand(
                new DelegateCommand<object>(showBaseStationReviewView));

            ViewCommands.ShowCalibratePressureWindowCommand.RegisterCommand(
                new DelegateCommand<object>(showCalibratePressureWindow));
            ViewCommands.ShowManualTuningWindowCommand.RegisterCommand(
                new DelegateCommand<object>(showManualTuningWindow));

            ViewCommands.ShowSetTimeWindowCommand.RegisterCommand(
                new DelegateCommand<object>(showSetTimeWindow));

            ViewCommands.ShowSyncOptionsWindowCommand.RegisterCommand(
                new DelegateCommand<object>(showSyncOptionsWindow));

            ViewCommands.ShowSyncDetailsWindowCommand.RegisterCommand(
                new DelegateCommand<object>(showSyncDetailsWindow));

            ViewCommands.ShowStatusViewCommand.RegisterCommand(
                new DelegateCommand<object>(showStatusView));

            ViewCommands.ShowGPSStatusViewCommand.RegisterCommand(
                new DelegateCommand<object>(showGPSStatusView));

            ViewCommands.ShowGPSWindowCommand.RegisterCommand(
                new DelegateCommand<object>(showGPSWindow));

            ViewCommands.ShowGoToLatLonDialogCommand.RegisterCommand
                (new DelegateCommand<GeoPoint>(ShowGoToLatLonDialog));
            ViewCommands.ShowLaybackHistoryWindowCommand.RegisterCommand(
                new DelegateCommand<object>(showLaybackHistoryWindow));
            ViewCommands.ShowLaybackDistanceWindowCommand.RegisterCommand(
                new DelegateCommand<object>(showLaybackDistanceWindow));

            ViewCommands.ShowChangeMarkerDialogCommand.RegisterCommand(
                new DelegateCommand<object>(showChangeMarkerDialog));

            ViewCommands.ShowChangeMarkerGroupDialogCommand.RegisterCommand(
                new DelegateCommand<object>(showChangeMarkerGroupDialog));

            ViewCommands.ShowChangeSurveyLineDialogCommand.RegisterCommand(
                new DelegateCommand<SurveyLineVO>(showChangeSurveyLineDialog));
            ViewCommands.ShowChangeTargetDialogCommand.RegisterCommand(
                new DelegateCommand<object>(showChangeTargetDialog));

            ViewCommands.ShowCreateNewSurveyDialogCommand.RegisterCommand(
                new DelegateCommand<object>(createNewSurveyDialog));
            ViewCommands.ShowSelectSurveyDialogCommand.RegisterCommand(
                new DelegateCommand<object>(showSelectSurveyDialog));

            ViewCommands.ShowEditSurveyDialogCommand.RegisterCommand(
                new DelegateCommand<object>(showEditSurveyDialog));
            ViewCommands.ShowErrorMonitorCommand.RegisterCommand(
                new DelegateCommand<object>(showErrorMonitorView));
            ViewCommands.ShowOutOfSequenceErrorDialogCommand.RegisterCommand(
                new DelegateCommand<object>(showOutOfSequenceErrorDialog));
            ViewCommands.ShowExportLogWindowCommand.RegisterCommand(
                new DelegateCommand<object>(showExportLogWindow));

            ViewCommands.ExportVectorMagLogCommand.RegisterCommand(
                new DelegateCommand<object>(showExportVectorMagLog));
            ViewCommands.ExportVectorMagStatusCommand.RegisterCommand(
                new DelegateCommand<object>(showExportVectorMagStatus));

            ViewCommands.ShowFirmwareFlasherViewCommand.RegisterCommand
                (new DelegateCommand<object>(ShowFirmwareFlasherView));
            ViewCommands.ShowSendDiagnosticsViewCommand.RegisterCommand(
                new DelegateCommand<object>(showSendDiagnosticsView));

            ViewCommands.ShowAnalysisDialogCommand.RegisterCommand(
                new DelegateCommand<object>(showAnalysisDialog));

            ViewCommands.CreateSurfacePlot.RegisterCommand(
                new DelegateCommand<SurfacePlotArgs>(createSurfacePlot));

            ViewCommands.RegenerateSurfacePlot.RegisterCommand(
                new DelegateCommand<GeoImageModel>(RegenSurfacePlot));

            ViewCommands.ShowPreferencesDialogCommand.RegisterCommand(
                new DelegateCommand<object>(showPreferencesDialog));

            ViewCommands.ShowGuideLineDialogCommand.RegisterCommand(
                new DelegateCommand<GuideLineVO>(showEditGuideLineDialog));

            ViewCommands.SelectGuideLineCommand.RegisterCommand(
                new DelegateCommand<GuideLineVO>(selectGuideLine));

            ViewCommands.SelectGuideGridCommand.RegisterCommand(
                new DelegateCommand<GuideLineVO>(selectGuideGrid));

            ViewCommands.ShowGuideGridDialogCommand.RegisterCommand(
                new DelegateCommand<object>(showGuideGridDialog));

            ViewCommands.ShowGuideGridListWindowCommand.RegisterCommand(
                new DelegateCommand(showGuideGridListWindow));

            ViewCommands.ShowMagArrayConfigurator.RegisterCommand(
                new DelegateCommand(showMagArrayConfigurator));

            ViewCommands.ShowMultiPortConfigurator.RegisterCommand(
                new DelegateCommand(showMultiPortConfigurator));

            ViewCommands.ShowHelp.RegisterCommand(
                new DelegateCommand<string>(showHelp));
            ViewCommands.EditHelp.RegisterCommand(
                new DelegateCommand<string>(editHelp));
            ViewCommands.EditHelpSource.RegisterCommand(
                new DelegateCommand<string>(editHelpSource));
        }

        /// <summary>
        /// The three help handlers resolve the HelpController each time and pass the help id
        /// through unchanged.
        /// </summary>
        private void editHelpSource(string helpId)
        {
            var helpController = Container.Resolve<Help.HelpController>();
            helpController.EditHelpSource(helpId);
        }

        private void editHelp(string helpId)
        {
            var helpController = Container.Resolve<Help.HelpController>();
            helpController.EditHelp(helpId);
        }

        private void showHelp(string helpId)
        {
            var helpController = Container.Resolve<Help.HelpController>();
            helpController.ShowHelp(helpId);
        }

        /// <summary>
        /// The model's view is cast to Window with as, and only the model is null-checked before
        /// Show. ShowActivated makes the window take focus when it appears.
        /// </summary>
        private void showSyncDetailsWindow(object obj)
        {
            var presentationModel = Container.Resolve<ITimeViewPresentationModel>();
            if (presentationModel != null)
            {
                var window = presentationModel.View as Window;
                window.ShowActivated = true;
                window.Show();
            }
        }

        /// <summary>
        /// Keeps a single configurator window. If one is open it is restored from minimized and
        /// activated. Otherwise a new one is resolved and shown non-modally.
        /// </summary>
        private void showMagArrayConfigurator()
        {
            var config = Application.Current.Windows.OfType<Dialogs.MagArrayConfigurator.MagArrayConfigurator>().FirstOrDefault();

            if (config is null)
            {
                var magArrayView = Container.Resolve<Dialogs.MagArrayConfigurator.MagArrayConfigurator>();
                magArrayView.Show();
                return;
            }

            if (config.WindowState == WindowState.Minimized)
                config.WindowState = WindowState.Normal;
            config.Activate();
        }

        /// <summary>
        /// Single-instance like the mag array configurator, but both paths share the same steps.
        /// Show does no harm on a window that is already visible, and Activate brings it to the
        /// front.
        /// </summary>
        private void showMultiPortConfigurator()
        {
            var wnd = Application.Current.Windows.OfType<Setup.MagArrayConfigurator.MultiPortComposer.MultiPortComposerWindow>().FirstOrDefault();
            if (wnd == null)
                wnd = Container.Resolve<Setup.MagArrayConfigurator.MultiPortComposer.MultiPortComposerWindow>();
            if (wnd.WindowState == WindowState.Minimized)
                wnd.WindowState = WindowState.Normal;
            wnd.Show();
            wnd.Activate();
        }

        /// <summary>
        /// Flow: the export options dialog is seeded with the image's pixel size, font scale 1 and
        /// 96 dpi, then a file path is chosen, then the image is rendered at the chosen size and
        /// rescaled and encoded on a worker. Only an explicit false from the options dialog
        /// cancels.
        /// </summary>
        private void SaveImageToFile(IGeoImageModel geoImageModel)
        {
            var exportImageDlg = new ExportImageDialog
            {
                Args = new ExportMapArgs
                {
                    PixelWidth = geoImageModel.ImageWidth,
                    PixelHeight = geoImageModel.ImageHeight,
                    FontScale = 1.0,
                    Dpi = 96
                },
            };

            var dr = exportImageDlg.ShowDialog();
            if (dr == false) return;
            var mapArgs = exportImageDlg.Args;

            // The image's name is preferred as the default file name. An unnamed image falls back
            // to its image type's name.
            string exportFilename = string.IsNullOrEmpty(geoImageModel.ImageName)
                ? geoImageModel.ImageType.Name
                : geoImageModel.ImageName;

            var selectedPath = GetImageFilePath(exportFilename);

            if (String.IsNullOrWhiteSpace(selectedPath))
                return;

            // The leading dot is dropped before parsing, so "map.TIF" gives "TIF", and the parse
            // ignores case.
            var fileExtension = Path.GetExtension(selectedPath).Remove(0, 1);
            if (Enum.TryParse(fileExtension, ignoreCase: true, out GeoImageFormats fileFormat))
            {
                // The pixel sizes are truncated to int, so 1023.7 becomes 1023. This rendering
                // runs on the UI thread before the worker starts.
                byte[] imageData = geoImageModel.ToByteArray(fileFormat, (int)mapArgs.PixelWidth, (int)mapArgs.PixelHeight);

                var task = Task.Run(() =>
                {
                    // FileMode.Create replaces an existing file. The save dialog has already asked
                    // the user to confirm overwriting.
                    using var outputStream = new FileStream(selectedPath, FileMode.Create);

                    // CropScaleMode.Max fits the image inside the width and height without
                    // cropping, keeping its aspect ratio. Cubic interpolation is used for the
                    // resize.
                    var imgSettings = new PhotoSauce.MagicScaler.ProcessImageSettings
                    {
                        Interpolation = PhotoSauce.MagicScaler.InterpolationSettings.Cubic,
                        Height = (int)mapArgs.PixelHeight,
                        Width = (int)mapArgs.PixelWidth,
                        SaveFormat = fileFormat.ToMagicScalerFileFormat(),
                        ResizeMode = PhotoSauce.MagicScaler.CropScaleMode.Max,
                        MetadataNames = new[] { "/ifd" },
                    };

                    var watch = new System.Diagnostics.Stopwatch();
                    watch.Start();

                    PhotoSauce.MagicScaler.MagicImageProcessor.ProcessImage(imageData, outputStream, imgSettings);
                    watch.Stop();
                });
                // The UI thread blocks for at most 10 seconds. A write still running after that
                // keeps going in the background and shows no message. Only a fault seen within the
                // wait reports "Could not save image"; WaitAny does not rethrow it, as Wait would.
                Task.WaitAny(new[] { task }, 10 * 1000);
                if (task.IsFaulted)
                {
                    MessageBox.Show("Could not save image");
                }
            }
            else
            {
                MessageBox.Show("Unknown file type: " + fileExtension, "Save Image Error", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// The range selection is made with notifyAll false, and the point is then set to the
        /// target's time. Errors are shown to the user and then rethrown, so the command's caller
        /// also sees them.
        /// </summary>
        private void SelectTarget(TargetVO target)
        {
            try
            {
                if (target is null)
                    return;

                // Set the selection duration
                ViewSelectionModel.SelectRange(this, target, notifyAll: false);
                ViewSelectionModel.SelectPoint(target.TargetTime);
            }
            catch (Exception e)
            {
                User.Tell("An error occurred selecting target.\n " + e.Message, MessageTypes.Error);
                throw;
            }

        }
        /// <summary>
        /// A target with no location gets one looked up from the GPS readings at the target time.
        /// The value is stored on the target object itself, so later calls reuse it. The map pan
        /// goes through GotoLatLonCommand, so every handler on that command runs.
        /// </summary>
        private void GotoTarget(object obj)
        {
            try
            {
                if (!(obj is TargetVO target))
                    return;

                if (target.Location == null)
                {
                    target.Location = Gps.GPSReadings.GetFishLocation(target.TargetTime);
                }

                // Set the selection duration
                ViewSelectionModel.SelectRange(this, target, notifyAll: false);
                ViewSelectionModel.SelectPoint(target.TargetTime);

                // Set the map location
                ViewCommands.GotoLatLonCommand.Execute(target?.Location);
            }
            catch (Exception e)
            {
                User.Tell("An error occurred during goto target.\n " + e.Message, MessageTypes.Error);
                throw;
            }

        }

        /// <summary>
        /// Accepts either a grid or a line. A line is mapped to its grid through GridId. Any other
        /// parameter, an unknown id or the NullGrid sentinel shows a message and stops.
        /// </summary>
        private void showGuideGridDialog(object target)
        {
            try
            {
                var guideLine = Container.Resolve<IGuideLine>();

                GuideGridVO guideGridVO = target switch
                {
                    GuideGridVO vo => guideLine.GetGuideGridVO(vo.Id),
                    GuideLineVO vo => guideLine.GetGuideGridVO(vo.GridId),
                    _ => null
                };

                if (guideGridVO is null || guideGridVO == GuideGridVO.NullGrid)
                {
                    MessageBox.Show("Cannot find the selected guide grid.");
                    return;
                }

                var geoPlotPresenter = Container.Resolve<IGeoPlotPresentationModel>();
                var measurement = geoPlotPresenter.Measurement;

                var guideGridDialog = Container.Resolve<GuideGridDialog>();
                // Bearings are stored as true bearings but edited as display bearings in the
                // current projection, measured from the grid's start point.
                guideGridDialog.GuideGridArgs = new GuideGridArgs(guideGridVO) { Bearing = measurement.TrueToDisplayBearing(geoPlotPresenter.Projection, guideGridVO.Start, guideGridVO.Bearing) };

                guideGridDialog.ShowDialog();
                if (guideGridDialog.IsCancelled)
                {
                    return;
                }

                var args = guideGridDialog.GuideGridArgs;
                // The edited bearing is converted back to a true bearing from the possibly edited
                // start point, so it is stored consistently with the other saved grids.
                args.Bearing = measurement.DisplayToTrueBearing(geoPlotPresenter.Projection, args.Start, args.Bearing);

                // The edit is applied by deleting the old grid and then adding a new grid from the
                // edited arguments. The delete must come first.
                SurveyCommands.DeleteGuideGridCommand.Execute(guideGridVO);
                SurveyCommands.AddGuideGridCommand.Execute(args);
            }
            catch (Exception e)
            {
                User.Tell("An error occurred in the Guide Grid Dialog.\n" + e.Message, MessageTypes.Error);
            }
        }

        /// <summary>
        /// Resolves the selection model from the container rather than using the ViewSelectionModel
        /// field.
        /// </summary>
        private void selectGuideLine(GuideLineVO guideLine)
        {
            try
            {
                Container.Resolve<IViewSelectionModel>().SelectGuideLine(guideLine);
            }
            catch (Exception e)
            {
                User.Tell("An error occurred selecting a guide line.\n" + e.Message, MessageTypes.Error);
            }
        }

        /// <summary>
        /// The grid is selected before the line, and both calls receive the same guide line.
        /// </summary>
        private void selectGuideGrid(GuideLineVO guideLine)
        {
            try
            {
                var viewSelModel = Container.Resolve<IViewSelectionModel>();
                viewSelModel.SelectGuideGrid(guideLine);
                viewSelModel.SelectGuideLine(guideLine);
            }
            catch (Exception e)
            {
                User.Tell("An error occurred selecting a guide grid.\n" + e.Message, MessageTypes.Error);
            }
        }

        /// <summary>
        /// Only a true result from the editor applies the change. What is sent is the editor's
        /// GuideLine, which the dialog may have changed.
        /// </summary>
        private void showEditGuideLineDialog(GuideLineVO guideLine)
        {
            var dlg = Container.Resolve<GPS.GuideLineEditor.GuideLineEditor>();
            dlg.GuideLine = guideLine;
            if (dlg.ShowDialog() == true)
            {
                SurveyCommands.ChangeGuideLineCommand.Execute(dlg.GuideLine);
            }
        }

        /// <summary>
        /// Each call opens a separate 320 by 450 non-modal window whose view model is built from
        /// the current guide line model.
        /// </summary>
        private void showGuideGridListWindow()
        {
            var guideLine = Container.Resolve<IGuideLine>();

            if (guideLine is null)
                return;

            var view = new Window()
            {
                Title = "Guide Grids",
                Width = 320,
                Height = 450,
                Content = new GuideGridListView()
                {
                    DataContext = new GuideGridListViewModel(guideLine, EventAggregator)
                }
            };

            view.Show();

        }

        private void showPreferencesDialog(object noArg)
        {
            try
            {
                var preferences = Container.Resolve<IPreferencesDialogPresentationModel>();
                preferences.Show();
            }
            catch (Exception e)
            {
                User.Tell("An error occurred in preferences dialog.\n" + e.Message, MessageTypes.Error);
            }
        }

        /// <summary>
        /// Checks the licence first. Then it clones the arguments, queues the surface plot on a
        /// modal progress dialog and reacts to the result: a cancel restores the images the plot
        /// removed, and a success deletes them and refreshes. An out-of-memory error gets its own
        /// message.
        /// </summary>
        private void createSurfacePlot(SurfacePlotArgs args)
        {
            try
            {
                if (!Licence.HasPermission(LicenceFeature.SurfacePlot))
                {
                    MessageBox.Show("Contact Northwind Instruments for licensing.");
                    return;
                }

                var modalDlg = new ModalProgressDialog
                {
                    Title = "Creating surface plot",
                    Caption = "Working..."
                };
                // Each image type has its own image model registered under the type's name, and
                // that model is the one restored or refreshed afterwards.
                var imageModel = Container.Resolve<IMultiGeoImageModel>(args.ImageType.Name);

                // The clone keeps the canceller and progress from being written into the caller's
                // object, such as options stored on an existing image.
                args = args.Clone();
                args.Canceller = modalDlg.CancellationTokenSource;
                args.Progress = modalDlg.Progress;

                // Apply base station correction if it has been applied to the survey.
                args.IsBaseStationCorrectionApplied = BaseStation.IsBaseStationDataApplied;

                // The work is queued on the dialog rather than started here, and runs under the
                // dialog's cancellation source.
                modalDlg.QueueOperation(() =>
                {
                    var surfacePlot = Container.Resolve<SurfacePlot>();
                    surfacePlot.CreateSurfacePlot(args);
                });

                // Only false counts as cancelled. Any other result takes the success path.
                if (modalDlg.ShowDialog() == false)
                {
                    imageModel.RestoreRemovedImages();
                    User.Tell(args.ImageType.Name.DeCamelCap() + " plot was cancelled.");
                }
                else
                {
                    User.Tell("Reloading images");
                    imageModel.DeleteRemovedImages();
                    imageModel.Refresh(withNotification: true);
                    
                    User.Tell(args.ImageType.Name.DeCamelCap() + " is done.");
                }


            }
            catch (OutOfMemoryException)
            {
                MessageBox.Show("Out of Memory Error",
                    "The selected area is too big. Try something smaller by zooming in to that area.");
            }
            catch (Exception)
            {
                User.Tell("An error occurred while calculating the surface plot.",
                    MessageTypes.Error);
            }
        }

        /// <summary>
        /// Re-creates an image from the options saved with it. The image is removed from its model
        /// first, so a cancelled re-creation can put it back through RestoreRemovedImages.
        /// </summary>
        private void RegenSurfacePlot(IGeoImageModel gim)
        {
            if (gim.SurfacePlotOptions is null)
            {
                User.Tell("Cannot re-create image " + gim.ImageName + ". Original parameters are not available.",
                    MessageTypes.Error);
                return;
            }

            var imgModel = Container.Resolve<IMultiGeoImageModel>(gim.ImageType.Name);

            imgModel.RemoveImage(gim);

            // The new plot takes the old image's id, name and series, so it replaces the old image
            // instead of being added beside it.
            gim.SurfacePlotOptions.ImageId = gim.ImageId;
            gim.SurfacePlotOptions.ImageName = gim.ImageName;
            gim.SurfacePlotOptions.Series = gim.Series;

            // Apply base station correction if it has been applied to the survey.
            gim.SurfacePlotOptions.IsBaseStationCorrectionApplied = BaseStation.IsBaseStationDataApplied;

            createSurfacePlot(gim.SurfacePlotOptions);
        }

        private void ShowFirmwareFlasherView(object obj)
        {
            try
            {
                var presentationModel = Container.Resolve<Views.FirmwareFlasher.IFirmwareFlasherPresentationModel>();
                presentationModel.View.ShowDialog();
            }
            catch (Exception e)
            {
                User.Tell("An error occurred in Firmware flasher view.\n" + e.Message, MessageTypes.Error);
            }
        }

        /// <summary>
        /// Checks the licence first. A target opens the dialog with that target and its date range,
        /// and a plain DateRange opens it with the range only. Any other parameter shows nothing.
        /// </summary>
        private void showAnalysisDialog(object param)
        {
            try
            {
                if (!Licence.HasPermission(LicenceFeature.TargetAnalysis))
                {
                    MessageBox.Show("Contact Northwind Instruments for licencing details.");
                    return;
                }

                var analysis = Container.Resolve<IAnalysisPresentationModel>();
                if (param is TargetVO target)
                {
                    analysis.Target = target;
                    analysis.SelectionRange = target.DateRange;
                    analysis.ShowDialog();
                }
                else if (param is DateRange range)
                {
                    analysis.SelectionRange = range;
                    analysis.ShowDialog();
                }
            }
            catch (Exception e)
            {
                User.Tell("An error occurred in Analysis dialog.\n" + e.Message, MessageTypes.Error);
            }
        }

        /// <summary>
        /// Pans the geographic plot to the point. Errors are shown to the user and not rethrown.
        /// </summary>
        private void GotoLatLon(GeoPoint geoPoint)
        {
            try
            {
                var geoPlot = Container.Resolve<IGeoPlotPresentationModel>();
                geoPlot.Goto(geoPoint);
            }
            catch (Exception e)
            {
                User.Tell("An error occurred going to a location.\n" + e.Message, MessageTypes.Error);
            }
        }

        /// <summary>
        /// The dialog starts at the given point. Confirmed coordinates are sent through
        /// GotoLatLonCommand, not straight to GotoLatLon, so every handler on that command runs.
        /// </summary>
        private void ShowGoToLatLonDialog(GeoPoint startPoint)
        {
            try
            {
                var dialog = new GetLatLonDialog();
                dialog.ViewModel.Label = "Go To";
                dialog.ViewModel.FromGeoPoint(startPoint);
                dialog.ShowDialog();

                if (dialog.IsCancelled)
                    return;

                ViewCommands.GotoLatLonCommand.Execute(new GeoPoint
                    (dialog.LocationEditor.ViewModel.Latitude,
                    dialog.LocationEditor.ViewModel.Longitude));
            }
            catch (Exception e)
            {
                User.Tell("An error occurred in Go To Lat/Lon dialog.\n" + e.Message, MessageTypes.Error);
            }
        }

        /// <summary>
        /// Determine if a window of type T is already opened and open it the front. 
        /// </summary>
        /// <typeparam name="T">Windows type to look for</typeparam>
        /// <returns>True = existing window was found. False, no windows of this type found.</returns>
        private bool OpenExistingWindow<T>() where T : class
        {
            // Scans every open window of the application. The test uses as, so T may be an
            // interface. The first match is restored from minimized, activated and reported as
            // found.
            foreach (var window in Application.Current.Windows)
            {
                if ((window as T) != null)
                {
                    if (((Window)window).WindowState == WindowState.Minimized)
                    {
                        ((Window)window).WindowState = WindowState.Normal;
                    }
                    ((Window)window).Activate();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// An already open import window is only brought to the front, and the new definition is
        /// then ignored. Otherwise the view is given the definition and its select-file command
        /// runs at once. This method does not show the window itself.
        /// </summary>
        private void showReadingImportView(ReadingImportDefinition definition)
        {
            // If one is already opened, bring it to the front
            if (OpenExistingWindow<IMagReadingImportView>())
                return; // found an existing window

            try
            {
                var importDialog = Container.Resolve<MagReadingImportView>();
                importDialog.ViewModel.SetImportDefinition(definition);
                importDialog.ViewModel.SelectFileCommand.Execute();
            }
            catch (Exception e)
            {
                User.Tell("An error occurred in data import view.\n" + e.Message, MessageTypes.Error);
            }
        }

        /// <summary>
        /// The guide line mode is set on the view model before the open-window check. The wizard is
        /// then either brought forward or opened modally.
        /// </summary>
        private void showUniversalImportView_GuideLines()
        {
            try
            {
                var importViewModel = Container.Resolve<UniversalImportViewModel>();
                importViewModel.SetGuideLineImportMode();

                if (OpenExistingWindow<UniversalImportWizardWindow>() == false)
                {
                    var importDialog = Container.Resolve<UniversalImportWizardWindow>();
                    importDialog.ShowDialog();
                }

            }
            catch (Exception e)
            {
                User.Tell("An error occurred in data import view.\n" + e.Message, MessageTypes.Error);
            }
        }

        /// <summary>
        /// Same as the guide line variant, with the mag and GPS import mode set instead.
        /// </summary>
        private void showUniversalImportView_MagGps()
        {
            try
            {
                var importViewModel = Container.Resolve<UniversalImportViewModel>();
                importViewModel.SetMagAndGpsImportMode();

                if (OpenExistingWindow<UniversalImportWizardWindow>() == false)
                {
                    var importDialog = Container.Resolve<UniversalImportWizardWindow>();
                    importDialog.ShowDialog();
                }

            }
            catch (Exception e)
            {
                User.Tell("An error occurred in data import view.\n" + e.Message, MessageTypes.Error);
            }
        }

        /// <summary>
        /// Keeps one review window. A new one is initialised before it is shown.
        /// </summary>
        private void showBaseStationReviewView(object param)
        {
            try
            {
                if (OpenExistingWindow<IBaseStationReviewView>())
                    return; // found and opened an existing window

                var baseStationReview = Container.Resolve<IBaseStationReviewPresentationModel>();
                baseStationReview.InitializeView();
                baseStationReview.Show();
            }
            catch (Exception e)
            {
                User.Tell("An error occurred in base station review dialog.\n" + e.Message, MessageTypes.Error);
            }
        }

        /// <summary>
        /// The bounds parameter is not read. The user picks a TIFF file, which is imported as a
        /// background image with no mask colour and without replacing existing images.
        /// </summary>
        private void ShowDownloadImageDialog(GeoBounds bnds)
        {
            string filePath = GetFileName();
            if (string.IsNullOrEmpty(filePath))
                return;

            var args = new ImportImageArgs
            {
                ImageType = GeoImageTypes.Background,
                FilePath = filePath,
                MaskColor = null,
                IsReplacement = false
            };

            SurveyCommands.ImportImageCommand.Execute(args);

        }

        /// <summary>
        /// Returns an empty string when the dialog is not confirmed. The caller treats an empty
        /// result as a cancel.
        /// </summary>
        private static string GetFileName()
        {
            var dlg = new OpenFileDialog
            {
                Title = "TIFF File Location",
                Filter = "TIFF Image Files (*.tif)|*.tif|All Files (*.*)|*.*",
                CheckFileExists = true
            };

            bool? dlgResult = dlg.ShowDialog();

            return (bool)dlgResult ? dlg.FileName : "";
        }

        /// <summary>
        /// The parameter is cast to SetupAnchor, so any other value throws and is reported. A null
        /// parameter to showSetupView means "show", and the call sets SetupViewModel before
        /// GotoPage uses it.
        /// </summary>
        private void gotoSetupWizardPage(object param)
        {
            try
            {
                var page = (SetupAnchor)param;
                showSetupView(null);
                SetupViewModel.GotoPage(page);
            }
            catch (Exception e)
            {
                User.Tell("An error occurred showing setup view.\n" + e.Message,
                    MessageTypes.Error);
            }
        }
        /// <summary>
        /// Wraps a view in a new topmost window that sizes itself to its content. The view's
        /// MaxWidth is copied onto the window, and the cast requires the view to be a
        /// FrameworkElement.
        /// </summary>
        private void AddWindowToApp(object view)
        {
            var window = new Window()
            {
                Content = view,
                Topmost = true,
                MaxWidth = ((FrameworkElement)view).MaxWidth,
                SizeToContent = SizeToContent.WidthAndHeight,
                Icon = Utils.GetBitmap("pack://application:,,,/Views;component/Shared/Images/MagIcon.png")
            };
            window.Show();
        }

        /// <summary>
        /// Runs only while the main window is hidden, and does nothing otherwise. It splits the
        /// primary screen at the golden ratio, with main on the left and a two-way serial terminal
        /// on the right.
        /// </summary>
        private void showMainAndTerminal(object param)

        {
            // phi is about 0.618 and gal about 0.382. On a 1920 pixel wide screen, main spans x 0
            // to 1186.6 and the terminal starts at 1186.6 with a width of 733.4.
            double phi = 1 / ((1 + Math.Sqrt(5)) / 2); // golden ratio 0.618033988749895;
            double gal = 1 - phi;  // 0.381966011250105d;

            var main = Application.Current.MainWindow;
            if (main != null)
            {
                if (!main.IsVisible)
                {
                    // position main
                    main.Left = 0;
                    main.Width = SystemParameters.FullPrimaryScreenWidth * phi;
                    main.Top = 0;
                    // FullPrimaryScreenHeight is the client height of a full-screen window, so the
                    // caption height is added to make the whole window fill it.
                    main.Height = SystemParameters.FullPrimaryScreenHeight + SystemParameters.CaptionHeight;
                    main.Show();

                    if (main.WindowState == WindowState.Minimized)
                    {
                        main.WindowState = WindowState.Normal;
                    }

                    // put terminal to the right of main
                    var pm = Container.Resolve<ISerialPortMonitorPresentationModel>();
                    // The terminal is bound to no particular device and allows two-way traffic,
                    // with two-way mode switched on before it is shown.
                    pm.DeviceType = DeviceType.None;
                    pm.AllowTwoWay = true;
                    pm.IsTwoWay = true;
                    pm.ShowInWindow();

                    var terminal = pm.WindowView;

                    // The terminal is positioned only if ShowInWindow produced a window. Main is
                    // activated last in either case so that it ends up in front.
                    if (terminal != null)
                    {
                        terminal.Left = SystemParameters.FullPrimaryScreenWidth * phi;
                        terminal.Width = SystemParameters.FullPrimaryScreenWidth * gal;
                        terminal.Top = 0;
                        terminal.Height = SystemParameters.FullPrimaryScreenHeight + SystemParameters.CaptionHeight;
                    }

                    // make sure main is on top
                    main.Activate();
                }
            }
        }

        /// <summary>
        /// Same golden-ratio layout as showMainAndTerminal, with the GPS window on the right. The
        /// GPS window is placed and shown only when the presenter's view is a Window.
        /// </summary>
        private void showMainWindow(object param)
        {
            double phi = 1 / ((1 + Math.Sqrt(5)) / 2); // golden ratio 0.618033988749895;
            double gal = 1 - phi;  // 0.381966011250105d;

            var main = Application.Current.MainWindow;
            if (main != null)
            {
                if (!main.IsVisible)
                {
                    main.Left = 0;
                    main.Width = SystemParameters.FullPrimaryScreenWidth * phi;
                    main.Top = 0;
                    main.Height = SystemParameters.FullPrimaryScreenHeight + SystemParameters.CaptionHeight;
                    main.Show();

                    if (main.WindowState == WindowState.Minimized)
                    {
                        main.WindowState = WindowState.Normal;
                    }

                    // open GPS window on right side of screen.
                    var presenter = Container.Resolve<IGPSWindowPresentationModel>();
                    if (presenter.View is Window gpsWindow)
                    {
                        gpsWindow.Left = SystemParameters.FullPrimaryScreenWidth * phi;
                        gpsWindow.Width = SystemParameters.FullPrimaryScreenWidth * gal;
                        gpsWindow.Top = 0;
                        gpsWindow.Height = SystemParameters.FullPrimaryScreenHeight + SystemParameters.CaptionHeight;
                        presenter.Show();
                    }

                    main.Activate();
                }
            }
        }

        /// <summary>
        /// The survey passed on is a clone, so the dialog's object is not shared with the new
        /// survey. The current magnetometer structure is passed along with it.
        /// </summary>
        private void createNewSurveyDialog(object param)
        {
            var dlg = new GetSurveyNameDialog();
            dlg.ShowDialog();
            if (dlg.DialogResult == true)
            {
                // The setup model (a singleton) runs the command behind its modal progress dialog
                // and closes it when the command completes, cancels or fails.
                Container.Resolve<ISetupPresentationModel>().CreateSurvey(dlg.SurveyVO.Clone(), Mag.Structure);
            }
        }

        /// <summary>
        /// The dialog starts from the current survey's values and is titled Edit Survey. Only a
        /// confirmed result is sent on, as a clone.
        /// </summary>
        private void showEditSurveyDialog(object param)
        {
            var survey = Container.Resolve<ISurvey>();
            var dlg = new GetSurveyNameDialog
            {
                SurveyVO = survey.ToSurveyVO(),
                Title = "Edit Survey"
            };
            dlg.ShowDialog();

            if (dlg.DialogResult == true)
            {
                SurveyCommands.UpdateSurveyCommand.Execute(dlg.SurveyVO.Clone());
            }
        }

        /// <summary>
        /// Any parameter that is not a TargetVO leaves the dialog without a target set.
        /// </summary>
        private void showChangeTargetDialog(object param)
        {
            var dlg = Container.Resolve<ChangeTargetView>();
            var vo = param as TargetVO;
            if (vo != null)
                dlg.ViewModel.SetTargetVO(vo);
            dlg.ShowDialog();
        }

        /// <summary>
        /// A null line is replaced by an empty SurveyLineVO, so the dialog always has an object to
        /// edit.
        /// </summary>
        private void showChangeSurveyLineDialog(SurveyLineVO surveyLineVo)
        {
            var window = Container.Resolve<IChangeSurveyLineView>();
            if (surveyLineVo is null)
                surveyLineVo = new SurveyLineVO();

            window.ViewModel.SetSurveyLineVO(surveyLineVo);
            window.ShowDialog();
        }

        /// <summary>
        /// A null parameter creates a new marker, a MarkerGroupVO opens the dialog for that group,
        /// and a MarkerVO opens that marker. Any other type is logged, and the dialog still opens
        /// with nothing set.
        /// </summary>
        private void showChangeMarkerDialog(object param)
        {
            try
            {
                var dlg = Container.Resolve<IChangeMarkerView>();
                if (param is null)
                {
                    var marker = new MarkerVO();
                    // A new marker that snaps to the path is stamped with the magnetometer's
                    // current reading time.
                    if (marker.SnapToPath)
                        marker.Time = Mag.ReadingTime;
                    var group = ViewSelectionModel.SelectedMarkerGroup;
                    // New markers never go into the group named "Layback Changes". When that group
                    // is selected, the default marker group is used instead.
                    marker.GroupID = group.Name == "Layback Changes"
                        ? MarkerGroup.GetDefaultMarkerGroup().ID
                        : group.ID;
                    dlg.ViewModel.SetMarkerVO(marker);
                }
                else if (param is MarkerGroupVO)
                {
                    var data = (MarkerGroupVO)param;
                    dlg.ViewModel.SetMarkerGroupVO(data);
                }
                else if (param is MarkerVO)
                {
                    var data = (MarkerVO)param;
                    dlg.ViewModel.SetMarkerVO(data);
                }
                else
                {
                    Logger.WriteLine("ShowChangeMarkerDialog got unexpected param type", LogCategory.Default);
                }

                dlg.ShowDialog();
            }
            catch (Exception e)
            {
                User.Tell("An error occurred in the change marker dialog.\n" + e.Message, MessageTypes.Error);
            }
        }

        private void showChangeMarkerGroupDialog(object param)
        {
            try
            {
                var dlg = Container.Resolve<ChangeMarkerGroupDialog>();

                // A non-null parameter is cast to MarkerGroupVO, so any other type throws and is
                // reported. Null opens the dialog on a new, empty group.
                dlg.MarkerGroupVO = param != null ? (MarkerGroupVO)param : new MarkerGroupVO();
                dlg.ShowDialog();
            }
            catch (Exception e)
            {
                User.Tell("An error occurred in change marker group dialog.\n" + e.Message, MessageTypes.Error);
            }
        }

        /// <summary>
        /// The selection model is updated before the event is published, so subscribers that read
        /// it see the new visibility.
        /// </summary>
        private void SetMarkerGroupVisibility(object param)
        {
            var args = param as NotifyMarkerVisibilityEventArgs;
            ViewSelectionModel.SetMarkerGroupVisibility(args);
            EventAggregator.GetEvent<NotifyMarkerVisibilityEvent>().Publish(args);
        }

        private void SelectMarkerGroup(MarkerGroupVO markerGroup)
        {
            ViewSelectionModel.SelectedMarkerGroup = markerGroup;
        }

        /// <summary>
        /// Selected markers are compared by MarkerNumber, not by reference. A different object with
        /// the same number does not replace the current selection or raise a new change.
        /// </summary>
        private void SelectMarker(MarkerVO marker)
        {
            if (marker is null)
                return;

            if (marker.MarkerNumber != ViewSelectionModel.SelectedMarker.MarkerNumber)
            {
                ViewSelectionModel.SelectedMarker = marker;
            }
        }

        /// <summary>
        /// Selection goes through SelectMarkerCommand so that every handler runs. Only markers
        /// snapped to the path also move the time selection and point. The map pans to the marker's
        /// location in every case.
        /// </summary>
        private void SelectAroundMarker(MarkerVO marker)
        {
            try
            {
                ViewCommands.SelectMarkerCommand.Execute(marker);

                // Set the selection duration
                if (marker.SnapToPath)
                {
                    ViewCommands.SelectAroundTimeCommand.Execute(marker.Time);
                    ViewSelectionModel.SelectPoint(marker.Time);
                }

                // Set the map location
                ViewCommands.GotoLatLonCommand.Execute(marker?.Location);
            }
            catch (Exception e)
            {
                User.Tell("An error occurred selecting around a marker.\n" + e.Message, MessageTypes.Error);
            }
        }

        /// <summary>
        /// A null time centres the selection on the current UTC time.
        /// </summary>
        private void CenterSelectionOnPoint(DateTime? time)
        {
            var pointTime = time ?? DateTime.UtcNow;

            ViewSelectionModel.SelectRangeAroundTime(pointTime);
        }
        /// <summary>
        /// Re-centres a selection of the given length on the current middle time, without notifying
        /// all listeners. Empty or unparsable text gives 3 minutes. Example: "00:05:00" gives 5
        /// minutes, but "5" parses as 5 days.
        /// </summary>
        private void SetSelectionDuration(string sDuration)
        {
            TimeSpan duration = TimeSpan.FromMinutes(3);

            if (!string.IsNullOrEmpty(sDuration))
            {
                if (!TimeSpan.TryParse(sDuration, out duration))
                {
                    duration = TimeSpan.FromMinutes(3);
                }
            }

            ViewSelectionModel.SelectRangeAroundTime(ViewSelectionModel.MidSelectionTime, duration, false);
        }

        /// <summary>
        /// The line is made the selected survey line, and the time selection is set to run from its
        /// start to its end.
        /// </summary>
        private void SelectSurveyLine(SurveyLineVO line)
        {
            ViewSelectionModel.SelectedSurveyLine = line;
            ViewSelectionModel.SelectRange(this, line.Start, line.End, notifyAll: false);
        }

        private void showExportLogWindow(object param)
        {
            var view = Container.Resolve<IExportLogView>();
            view.Show();
        }

        /// <summary>
        /// The default file name is the survey name passed through RemoveInvalidFilenameChars,
        /// followed by "_vectormag.csv".
        /// </summary>
        private void showExportVectorMagLog(object param)
        {
            string filename = Survey.SurveyName.RemoveInvalidFilenameChars() + "_vectormag.csv";
            showExportWithProgress(SurveyCommands.ExportVectorMagLogCommand, filename);
        }

        /// <summary>
        /// Same as the vector mag log, with the "_vectormag_status.csv" suffix.
        /// </summary>
        private void showExportVectorMagStatus(object param)
        {
            string filename = Survey.SurveyName.RemoveInvalidFilenameChars() + "_vectormag_status.csv";
            showExportWithProgress(SurveyCommands.ExportVectorMagStatusLogCommand, filename);
        }

        /// <summary>
        /// Asks about filtering by lines only when survey lines exist. Yes exports readings inside
        /// lines, No exports everything, and Cancel or closing the box stops. After the file is
        /// chosen, the export runs inside its progress dialog, and the file is opened only if the
        /// dialog returns true.
        /// </summary>
        private void showExportWithProgress(System.Windows.Input.ICommand exportCommand, string defaultFileName)
        {
            bool isLineFilter = false;
            if (SurveyLine.SurveyLines.Count > 0)
            {
                var dlgResult = MessageBox.Show("Do you want to export readings within lines only?",
                    "Export Vector Mag Readings", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
                switch (dlgResult)
                {
                    case MessageBoxResult.Cancel:
                        return;

                    case MessageBoxResult.No:
                        isLineFilter = false;
                        break;

                    case MessageBoxResult.Yes:
                        isLineFilter = true;
                        break;
                }
            }

            string fullFilename = GetExportFilePath(defaultFileName);
            if (string.IsNullOrEmpty(fullFilename))
                return;

            // One cancellation source is shared by the dialog and the export options, so
            // cancelling the dialog reaches the running export.
            var exportDlg = new ExportProgressDialog
            {
                Canceller = new CancellationTokenSource()
            };

            var options = new ExportOptions
            {
                Progress = new Progress<ProgressEventArgs>(exportDlg.UpdateExportProgress),
                Canceller = exportDlg.Canceller,
                Filename = fullFilename,
                ReadingFilter = isLineFilter ? ReadingFilter.LinesOnly : ReadingFilter.All,

                SurveyLines = isLineFilter ? SurveyLine.CloneSurveyLines() : null
            };

            exportDlg.Options = options;
            exportDlg.ExportCommand = exportCommand;

            if (exportDlg.ShowDialog() == true)
            {

                // The file's existence is checked before it is launched. A missing file gets an
                // error showing its full path.
                if (File.Exists(fullFilename))
                {
                    fullFilename.AutoLaunch();
                }
                else
                {
                    MessageBox.Show("Could not find exported file.\n" + fullFilename, "Error",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Runs the command with the chosen path and then opens the file. Nothing runs if no path
        /// was chosen.
        /// </summary>
        private void showSimpleExport(System.Windows.Input.ICommand exportCommand, string defaultFileName)
        {
            var fileName = GetExportFilePath(defaultFileName);
            if (string.IsNullOrEmpty(fileName))
                return;

            exportCommand.Execute(fileName);

            fileName.AutoLaunch();
        }

        /// <summary>
        /// A confirmed path makes its folder the new SurveyExportFolder, so the next export starts
        /// there. A cancel returns an empty string.
        /// </summary>
        private string GetImageFilePath(string defaultFileName)
        {
            var dlg = new SaveFileDialog
            {
                InitialDirectory = AppPath.SurveyExportFolder,
                OverwritePrompt = true,
                AddExtension = true,
                FileName = defaultFileName,
                Filter = GeoImageFormat.SupportedFileFilter,
                FilterIndex = 0
            };

            var dlgResult = dlg.ShowDialog();
            if (dlgResult == true)
            {
                AppPath.SurveyExportFolder = Path.GetDirectoryName(dlg.FileName);
                return dlg.FileName;
            }
            return "";
        }

        /// <summary>
        /// Same as GetImageFilePath but CSV-only, with .csv added when the user types no extension.
        /// </summary>
        private string GetExportFilePath(string defaultFileName)
        {
            var dlg = new SaveFileDialog
            {
                Title = "Export File",
                Filter = "CSV Files (*.csv)|*.csv|All Files (*.*)|*.*",
                InitialDirectory = AppPath.SurveyExportFolder,
                AddExtension = true,
                DefaultExt = ".csv",
                OverwritePrompt = true,
                FileName = defaultFileName
            };

            var dlgResult = dlg.ShowDialog();
            if (dlgResult == true)
            {
                AppPath.SurveyExportFolder = Path.GetDirectoryName(dlg.FileName);
                return dlg.FileName;
            }
            return "";
        }

        /// <summary>
        /// The dialog gets the survey controller before it opens. Close runs in finally, so the
        /// window is closed even when ShowDialog throws.
        /// </summary>
        private void showSelectSurveyDialog(object param)
        {
            var dialog = Container.Resolve<SelectSurveyDialog>();
            dialog.SelectSurveyControl.SurveyController = Container.Resolve<ISurveyController>();

            try
            {
                dialog.ShowDialog();
            }
            catch (Exception e)
            {
                // This exception is thrown when the open file dialog is canceled when opening a .csv file.
                if (e.Message != "The operation completed successfully")
                {
                    MessageBox.Show("An unexpected error occurred in the Survey Dialog\n" + e.Message);
                }
            }
            finally
            {
                dialog.Close();
            }
        }

        /// <summary>
        /// Unlike the other imports, this one sets a cancel command and runs with progress.
        /// </summary>
        private void ImportGpsFile(object param)
        {
            var fileImportView = Container.Resolve<IFileImportView>();
            fileImportView.ImportCommand = SurveyCommands.ImportGpsReadingCommand;
            fileImportView.CancelCommand = SurveyCommands.CancelImportGpsReadingCommand;
            fileImportView.ImportFileType = "GPS Reading Import";
            fileImportView.ProgressEvent = EventAggregator.GetEvent<FileImportProgressEvent>();
            fileImportView.RunWithProgress();
        }

        /// <summary>
        /// The parameter is ignored. The dialog is built for GuideLineVO, so XML is offered, and
        /// the chosen folder is remembered as GuideLineExportFolder before the export runs.
        /// </summary>
        private void SelectGuideGridExportFile(object param)
        {
            try
            {
                var exportArgs = new ExportObjectsArgs<GuideLineVO>
                {
                    Format = ExportFormat.Csv
                };

                var saveDlg = BuildSaveExportFileDialog<GuideLineVO>(exportArgs.Format);

                var dlgResult = saveDlg.ShowDialog();
                if (dlgResult != true)
                {
                    return;
                }

                AppPath.GuideLineExportFolder = Path.GetDirectoryName(saveDlg.FileName);

                exportArgs.FilePath = saveDlg.FileName;
                exportArgs.Format = GetExportFormatFromFilePath(saveDlg.FileName);

                ExportCommands.ExportGuideLines.Execute(exportArgs);
            }
            catch (Exception e)
            {
                User.Tell("An error occurred selecting a guide grid to export.\n" + e.Message,
                    MessageTypes.Error);
            }
        }

        /// <summary>
        /// The type parameter decides the title, file name and starting folder. Every type gets
        /// GPX, CSV, KML and GeoJSON, and guide lines and grids also get XML. Types not listed get
        /// an empty name and the survey export folder.
        /// </summary>
        private SaveFileDialog BuildSaveExportFileDialog<T>(ExportFormat format)
        {
            var type = typeof(T);

            string suggestedName;
            string initialDir = AppPath.SurveyExportFolder;
            var exportableFormats = new List<ExportFormat> {
                ExportFormat.Gpx,
                ExportFormat.Csv,
                ExportFormat.Kml,
                ExportFormat.GeoJson, };

            if (type == typeof(MarkerVO))
            {
                suggestedName = "Marker";
                initialDir = AppPath.MarkerExportFolder;
            }
            else if (type == typeof(MarkerGroupVO))
            {
                suggestedName = "Marker Group";
                initialDir = AppPath.MarkerExportFolder;
            }
            else if (type == typeof(GuideLineVO))
            {
                suggestedName = "Guide Line";
                initialDir = AppPath.GuideLineExportFolder;
                exportableFormats.Add(ExportFormat.Xml);
            }
            else if (type == typeof(GuideGridVO))
            {
                suggestedName = "Guide Grid";
                initialDir = AppPath.GuideLineExportFolder;
                exportableFormats.Add(ExportFormat.Xml);
            }
            else if (type == typeof(TargetVO))
            {
                suggestedName = "Target";
                initialDir = AppPath.SurveyExportFolder;
            }
            else
            {
                suggestedName = "";
            }

            // Filters are appended in list order, so GPX comes first and is preselected. For
            // MarkerVO, the title is "Export Marker File" and the default name is "Marker".
            var filter = new System.Text.StringBuilder();
            var fileExt = new System.Text.StringBuilder();

            foreach (var item in exportableFormats)
            {
                switch (item)
                {
                    case ExportFormat.Gpx:
                        filter = filter.Append("GPS Exchange Format Files (*.gpx )|*.gpx|");
                        break;
                    case ExportFormat.Csv:
                        filter = filter.Append("Comma Separated Files (*.csv )|*.csv|");
                        break;
                    case ExportFormat.Xml:
                        filter = filter.Append("Extensible Markup Language Files (*.xml )|*.xml|");
                        break;
                    case ExportFormat.Kml:
                        filter = filter.Append("Keyhole Markup Language Files (*.kml )|*.kml|");
                        break;
                    case ExportFormat.GeoJson:
                        // One GeoJSON entry covers both .geojson and .json, and
                        // GetExportFormatFromFilePath maps both to GeoJson.
                        filter = filter.Append("GeoJSON Files|*.geojson;*.json|");
                        break;
                    default:
                        User.ShowMessageBox($"Unsupported export format. ({item})", "Export Error");
                        break;
                }
            }

            return new SaveFileDialog
            {
                Title = "Export " + suggestedName + " File",
                Filter = filter.ToString().TrimEnd('|'),
                InitialDirectory = initialDir,
                FileName = suggestedName + fileExt.ToString(),
                OverwritePrompt = true
            };
        }

        /// <summary>
        /// Uses the view registered as "Guide Grid" with an XML filter. When it finishes, the guide
        /// line model is reloaded.
        /// </summary>
        private void SelectGuideGridImportFile(object param)
        {
            try
            {
                var fileImportView = Container.Resolve<IFileImportView>("Guide Grid");
                fileImportView.ImportCommand = SurveyCommands.GuideGridImportCommand;
                fileImportView.CancelCommand = SurveyCommands.CancelGuideGridImportCommand;
                fileImportView.ImportFileType = "Guide Grid and Line Import";
                fileImportView.Filter = "XML Files(*.xml)|*.xml|All Files(*.*)|*.* ";
                fileImportView.ProgressEvent = EventAggregator.GetEvent<FileImportProgressEvent>();
                fileImportView.Finished += OnImportGuideLineFileFinished;

                fileImportView.Run();
            }
            catch (Exception e)
            {
                User.Tell("An error occurred selecting a guide grid import file.\n" + e.Message, MessageTypes.Error);
            }
        }

        /// <summary>
        /// Imports guide lines with the Oasis command and a cancel command, then reloads the guide
        /// line model when the import finishes.
        /// </summary>
        private void SelectOasisGuideLineImportFile(object param)
        {
            try
            {
                var fileImportView = Container.Resolve<IFileImportView>("Guide Line");
                fileImportView.ImportCommand = SurveyCommands.OasisGuideLineImportCommand;
                fileImportView.CancelCommand = SurveyCommands.CancelGuideLineImportCommand;
                fileImportView.Finished += OnImportGuideLineFileFinished;
                fileImportView.ImportFileType = "Guide Line Import";
                fileImportView.ProgressEvent = EventAggregator.GetEvent<FileImportProgressEvent>();
                fileImportView.Run();

            }
            catch (Exception e)
            {
                User.Tell("An error occurred selecting a guide line import file.\n" + e.Message, MessageTypes.Error);
            }
        }

        /// <summary>
        /// The CSV guide line import sets no cancel command, unlike the Oasis one.
        /// </summary>
        private void SelectCsvGuideLineImportFile(object param)
        {
            try
            {
                var fileImportView = Container.Resolve<IFileImportView>("Guide Line");
                fileImportView.ImportCommand = SurveyCommands.CSVGuideLineImportCommand;
                fileImportView.Finished += OnImportGuideLineFileFinished;
                fileImportView.ImportFileType = "Guide Line Import";
                fileImportView.ProgressEvent = EventAggregator.GetEvent<FileImportProgressEvent>();
                fileImportView.Run();

            }
            catch (Exception e)
            {
                User.Tell("An error occurred selecting a guide line import file.\n" + e.Message, MessageTypes.Error);
            }

        }

        /// <summary>
        /// Shared by all three guide line and grid imports. Reloading the guide line model makes
        /// the imported lines and grids appear.
        /// </summary>
        private void OnImportGuideLineFileFinished(object o, EventArgs eventArgs)
        {
            var guideLine = Container.Resolve<IGuideLine>();
            guideLine.Load();
        }

        private void showSyncOptionsWindow(object param)
        {

            // The sync window is bound to the setup model and shown modally.
            var syncWindow = Container.Resolve<AdvancedSetupSyncWindow>();
            syncWindow.Model = Container.Resolve<ISetupPresentationModel>();
            syncWindow.ShowDialog();
        }

        /// <summary>
        /// The presenter's view is shown only when it is a Window.
        /// </summary>
        private void showAttitudeWindow(object param)
        {
            var presenter = Container.Resolve<Attitude.IAttitudePresentationModel>();
            if (presenter.View is Window window)
            {
                window.Show();
            }
        }

        private void showGPSWindow(object param)
        {
            var presenter = Container.Resolve<IGPSWindowPresentationModel>();
            presenter.Show();
        }

        /// <summary>
        /// Sampling is stopped before the dialog appears. A parameter must be a DateTime, which is
        /// shown next to the time of the last reading received.
        /// </summary>
        private void showOutOfSequenceErrorDialog(object param)
        {
            MagCommands.StopSampling.Execute(null);
            var errView = Container.Resolve<IOutOfSequenceErrorDialog>();
            if (param != null)
            {
                errView.ReceivedReadingTime = (DateTime)param;
                errView.LastReadingTime = Mag.LastReading.ReadingTime;
            }
            errView.Show();
        }

        /// <summary>
        /// Reuses the window that already hosts the view, or wraps the view in a window that hides
        /// on close. While the model returns the same view, repeated calls show the same window. A
        /// TimeError parameter shows time errors, and anything else shows warnings.
        /// </summary>
        private void showErrorMonitorView(object param)
        {
            var errorModel = Container.Resolve<IErrorMonitorPresentationModel>();
            var errorMonView = errorModel.View;
            // The view is cast to UserControl, so any other view type throws here.
            var errorMonWindow = ((System.Windows.Controls.UserControl)errorMonView).Parent as Window ?? PutViewInWindow(errorMonView as System.Windows.Controls.UserControl);

            var showOption = param as MessageTypes;
            if (showOption != null && showOption == MessageTypes.TimeError)
                errorModel.ShowTimeErrors();
            else
                errorModel.ShowWarnings();

            errorMonWindow.Title = "Bob - Notifications";
            errorMonWindow.Topmost = true;
            errorMonWindow.SizeToContent = SizeToContent.WidthAndHeight;
            // Closing the window clears the unread warning count. The window is only hidden, so it
            // stays available.
            errorMonWindow.Closing += (s, e) =>
            {
                errorModel.ResetUnreadWarningCount();
            };
            errorModel.Show();
        }

        /// <summary>
        /// The Closing handler cancels the close and hides the window instead, so the same window
        /// and content can be shown again.
        /// </summary>
        private Window PutViewInWindow(System.Windows.Controls.UserControl view)
        {
            var window = new Window();
            window.Content = view;
            window.Width = 550;
            window.Height = 400;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowInTaskbar = true;
            window.Icon = Utils.GetBitmap("pack://application:,,,/Views;component/Shared/Images/MagIcon.png");
            window.Closing += (sender, ev) =>
            {
                ev.Cancel = true;
                var theWindow = sender as Window;
                if (theWindow != null) theWindow.Hide();
            };
            return window;
        }

        /// <summary>
        /// MaxWidth is set to 750 before AddWindowToApp copies it onto the new window, so the
        /// status window is never wider than 750.
        /// </summary>
        private void showStatusView(object param)
        {
            var statusModel = Container.Resolve<IMagStatusPresentationModel>();

            if (statusModel.View is FrameworkElement viewAsFramwork)
            {
                viewAsFramwork.MaxWidth = 750;
            }

            AddWindowToApp(statusModel.View);
        }

        /// <summary>
        /// Each call wraps the GPS panel's view in another topmost window.
        /// </summary>
        private void showGPSStatusView(object param)
        {
            var gpsPanelModel = Container.Resolve<GPSPanelPresentationModel>();

            AddWindowToApp(gpsPanelModel.View);
        }

        private void showManualTuningWindow(object param)
        {
            var view = Container.Resolve<ManualTuningView>();
            view.ShowDialog();
        }

        /// <summary>
        /// A LaybackChangeVO with no Created value opens in Add mode. One with a Created value
        /// opens in Edit mode, locked when any locked marker's PayloadId matches the change's Id.
        /// Without a change the dialog opens in Add mode.
        /// </summary>
        private void showLaybackDistanceWindow(object param)
        {
            var dlg = Container.Resolve<LaybackDistanceView>();

            // This window can be opened by the main window, before it is loaded.
            // In that case, we want it centered, not on its parent.
            if (Application.Current.MainWindow.IsLoaded)
            {
                dlg.Owner = Application.Current.MainWindow;
            }

            if (param is LaybackChangeVO lbc)
            {
                dlg.ViewModel = new LaybackChangeVM(lbc);
                if (lbc.Created == null)
                {
                    dlg.SetMode(DialogMode.Add);
                }
                else
                {
                    dlg.ViewModel.IsMarkerLocked = Marker.Markers.Any(m => m.PayloadId == lbc.Id && m.IsLocked == true);
                    dlg.SetMode(DialogMode.Edit);
                }
            }
            else
            {
                dlg.SetMode(DialogMode.Add);
            }

            // The layback is written to the config once the dialog closes, whatever result it
            // returns.
            dlg.ShowDialog();
            Layback.WriteToConfig();
        }

        /// <summary>
        /// The window is owned by the main window only once the main window has loaded. A
        /// LaybackChangeVO parameter is passed to the window.
        /// </summary>
        private void showLaybackHistoryWindow(object param)
        {
            var dlg = Container.Resolve<LaybackHistoryWindow>();
            if (Application.Current.MainWindow.IsLoaded)
            {
                dlg.Owner = Application.Current.MainWindow;
            }
            if (param is LaybackChangeVO lbc)
            {
                dlg.LaybackChange = lbc;
            }
            dlg.ShowDialog();
        }

        private void showSetTimeWindow(object param)
        {
            var view = Container.Resolve<SetTimeView>();
            view.ShowDialog();
        }

        private void showCalibratePressureWindow(object param)
        {
            var dialogModel = Container.Resolve<Dialogs.SetPressureSensor.ISetPressureSensorDialogVM>();
            dialogModel.View.ShowDialog();
        }

        private void showSendDiagnosticsView(object param)
        {
            // The resolved view is cast to Window, so the registered view must be a window.
            var view = (Window)Container.Resolve<ISendDiagnosticsView>();
            view.ShowActivated = true;
            view.Show();
        }

        /// <summary>
        /// The parameter "Hide" hides the setup view. Any other string, or null, shows it. A
        /// non-string parameter makes the cast throw.
        /// </summary>
        private void showSetupView(object param)
        {
            var showWin = (string)param != "Hide";

            SetupViewModel = Container.Resolve<ISetupPresentationModel>();
            // NullSetupView is a placeholder. The real view is resolved and attached the first
            // time it is needed.
            if (SetupViewModel.View is NullSetupView)
            {
                SetupViewModel.View = Container.Resolve<ISetupView>();
            }

            if (showWin == false)
            {
                SetupViewModel.Hide();
                return;
            }

            SetupViewModel.Show();
        }

        #endregion Commands crap
    }
}
