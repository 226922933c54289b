/*
 * View model for a survey-log export panel. The constructor builds grouped column view models from
 * the mag structure and series controller, seeds export options from the current survey, lines and
 * targets, then merges the last saved options over them. Relay commands edit those options.
 * Generate validates them, settles empty line or target selections by asking the user, and picks
 * an output file. It then copies the column, line and heading-bias choices into the options, runs
 * the export command with a fresh cancellation source behind a progress dialog, and saves the
 * options. Options can also be saved to and loaded from chosen XML files.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using static ELREVEX.Infrastructure.Commands.ViewCommands;
using ELREVEX.Infrastructure.Dialogs;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Export;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Licensing;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Model.Export;
using ELREVEX.Model.Export.Base;
using ELREVEX.Model.Export.Survey;
using ELREVEX.Views.Analysis;
using ELREVEX.Views.Dialogs;
using Prism.Events;

namespace ELREVEX.Views.ExportLog {
    public partial class SurveyExportViewModel : ObservableValidator {

        /// <summary>
        /// Title and filter are shared by the save-options and load-options dialogs.
        /// </summary>
        private const string _fileDlgTitle = "Export Settings File";
        private const string _fileDlgFilter = "XML Files (*.xml)|*.xml|All Files (*.*)|*.*";
        private readonly IMag _mag;
        private readonly ISurvey _survey;
        private readonly ISurveyLine _surveyLine;
        private readonly ITarget _target;
        private readonly IEventAggregator _eventAggregator;
        private readonly IBaseStation _baseStation;
        private readonly ILicence _license;
        /// <summary>
        /// Created up front so Cancel works before any export has run; Generate replaces it on
        /// every run.
        /// </summary>
        private CancellationTokenSource _cancelSource = new CancellationTokenSource();
        /// <summary>
        /// Suggested name for the save-options dialog, updated after each save so the next dialog
        /// offers the last name used.
        /// </summary>
        private string _optionsFileName = "ExportOptions.xml";
        private string _optionsFilePath;

        /// <summary>
        /// Cleared whenever the Options property changes, and set after export, save and load.
        /// </summary>
        public bool AreOptionsSaved;

        [ObservableProperty]
        private bool _allowTargetAnalysis;

        [ObservableProperty]
        private bool _allowHeadingBiasCorrection;

        [ObservableProperty]
        private bool _allowMagLineLevelling;

        /// <summary>
        /// Checked by ValidateHeadingBiasViewModel when Generate calls ValidateAllProperties.
        /// </summary>
        [ObservableProperty]
        [CustomValidation(typeof(SurveyExportViewModel), nameof(ValidateHeadingBiasViewModel))]
        private HeadingBiasPanelViewModel _headingBiasPanelViewModel;

        /// <summary>
        /// Flat list holding the same column view model instances as the sensor and location
        /// groups, so a tick made in a group is seen here by GetSelectedColumns and
        /// MergeLoadedOptions.
        /// </summary>
        [ObservableProperty]
        private List<SurveyExportColumnVM> _columnList = new List<SurveyExportColumnVM>();

        [ObservableProperty]
        private GroupedExportColumnListVM _sensorColumnList = new GroupedExportColumnListVM();

        [ObservableProperty]
        private GroupedExportColumnListVM _locationColumnList = new GroupedExportColumnListVM();

        [ObservableProperty]
        private ObservableCollection<SurveyLineViewModel> _lines = new ObservableCollection<SurveyLineViewModel>();

        [ObservableProperty]
        private SurveyExportOptions _options = new SurveyExportOptions(true);


        public SurveyExportViewModel(IMag mag, ISurvey survey, ISurveyLine surveyLine, ITarget target,
            IEventAggregator eventAggregator, IBaseStation baseStation, ISeriesController seriesController, ILicence license) {
            SeriesController = seriesController;
            _mag = mag;
            _survey = survey;
            _surveyLine = surveyLine;
            _target = target;
            _eventAggregator = eventAggregator;
            _baseStation = baseStation;
            _license = license;

            // A survey reload closes this panel; see OnReloadSurvey.
            _eventAggregator.GetEvent<ReloadSurveyEvent>().Subscribe(OnReloadSurvey);
            // Delivered on the UI thread because the handler sets a bound property.
            _eventAggregator.GetEvent<BaseStationCorrectionAppliedEvent>().Subscribe(OnBaseStationCorrectionApplied,
                ThreadOption.UIThread);

            AllowTargetAnalysis = _license.HasPermission(LicenceFeature.TargetAnalysis);
            AllowHeadingBiasCorrection = _license.HasPermission(LicenceFeature.HeadingBias);
            // Levelling starts enabled only for pod arrays; SelectReadingFilter and
            // MergeLoadedOptions also require the lines-only filter.
            AllowMagLineLevelling = _mag.Structure.MagType == MagType.PodArray;

            // Column view models and Lines must exist before InitOptions, because its final
            // LoadLastOptions call walks ColumnList and Lines to restore ticks.
            LoadColumnVMs(seriesController);
            InitOptions(seriesController);
            HeadingBiasPanelViewModel = new HeadingBiasPanelViewModel();
        }

        public ISeriesController SeriesController { get; }

        /// <summary>
        /// Runs the panel's own validation, then reports one summary error, so the panel's errors
        /// block Generate through HasErrors.
        /// </summary>
        public static ValidationResult ValidateHeadingBiasViewModel(HeadingBiasPanelViewModel value, ValidationContext context) {
            value.Validate();
            if (value.HasErrors) {
                return new ValidationResult("Errors in heading bias");
            }
            return ValidationResult.Success;
        }

        /// <summary>
        /// Forwards to the options object; SetProperty writes through the callback and raises
        /// PropertyChanged only when the value differs.
        /// </summary>
        public bool IsBaseStationCorrectionApplied {
            get => _options.IsBaseStationCorrectionApplied;
            set =>
                SetProperty(_options.IsBaseStationCorrectionApplied, value,
                    _options, (o, applied) => { o.IsBaseStationCorrectionApplied = applied; });
        }

        public bool IsBaseStationCorrectionWanted {
            get => _options.IsBaseStationCorrectionWanted;
            set =>
                SetProperty(_options.IsBaseStationCorrectionWanted, value, _options,
                    (o, wanted) => { o.IsBaseStationCorrectionWanted = wanted; });
        }

        /// <summary>
        ///     Raised when a request is made to close the panel. Should really be in an
        ///     interface, but ELREVEX.Views doesn't have a way to implementing interface and
        ///     Prism navigation does.
        /// </summary>
        public event EventHandler RequestClose;

        /// <summary>
        /// Generated hook run when Options is assigned a different object, so loaded or new options
        /// count as unsaved until marked otherwise.
        /// </summary>
        partial void OnOptionsChanged(SurveyExportOptions value) {
            AreOptionsSaved = false;
        }

        private void OnReloadSurvey(ReloadSurveyEventArgs args) {
            // Closes only on the before-load notice; the after-load notice is ignored.
            if (args.IsBeforeLoad) RequestClose?.Invoke(this, EventArgs.Empty);
        }

        private void OnBaseStationCorrectionApplied(EventArgs obj) {
            IsBaseStationCorrectionApplied = _baseStation.IsBaseStationDataApplied;
        }

        private void InitOptions(ISeriesController seriesController) {
            // Defaults are comma delimiter, all readings and auto launch. The survey name has
            // invalid filename characters removed because GetExportLogFileName uses it as the
            // default export file name.
            Options = new SurveyExportOptions(true) {
                ColumnList =
                    new SurveyExportColumnList().InitColumnList(_mag.Structure, seriesController),
                ReadingFilter = ReadingFilter.All,
                Delimiter = ",",
                AutoLaunchFile = true,
                SurveyName = _survey.SurveyName.RemoveInvalidFilenameChars(),
                SurveyLines = _surveyLine.CloneSurveyLines(),
                Targets = _target.CloneTargets()
            };
            // Line view models wrap the live survey lines, while Options.SurveyLines above holds
            // clones.
            foreach (var line in _surveyLine.SurveyLines) {
                Lines.Add(new SurveyLineViewModel(line));
            }

            // If no last options load, Load returns null, MergeLoadedOptions returns early and
            // these defaults stay.
            LoadLastOptions();
        }

        private void LoadColumnVMs(ISeriesController seriesController) {
            var exportColumns = new SurveyExportColumnList().InitColumnList(_mag.Structure, seriesController);
            // Collate the sensor columns into an ordered list of groups
            foreach (var group in exportColumns.SensorColumnGroups) {
                // An unnamed group is labelled "Middle" for a pod array and "Mag" for any other
                // mag type.
                var groupName = group.GroupName;
                if (string.IsNullOrEmpty(groupName)) {
                    switch (_mag.Structure.MagType) {
                        case MagType.PodArray:
                            groupName = "Middle";
                            break;
                        default:
                            groupName = "Mag";
                            break;
                    }
                }

                var magGroupVM = new SurveyExportColumnGroupVM() { GroupName = groupName };
                foreach (var column in group.Columns) {
                    // Each column view model goes into both the flat ColumnList and its group.
                    var columnVM = new SurveyExportColumnVM(column);
                    ColumnList.Add(columnVM);
                    magGroupVM.Columns.Add(columnVM);
                }

                SensorColumnList.Groups.Add(magGroupVM);
            }

            // Collate the location columns into an ordered list of groups
            foreach (var group in exportColumns.LocationColumnGroups) {
                // Location groups get the same unnamed-group labels as sensor groups.
                var groupName = group.GroupName;
                if (string.IsNullOrEmpty(groupName)) {
                    switch (_mag.Structure.MagType) {
                        case MagType.PodArray:
                            groupName = "Middle";
                            break;
                        default:
                            groupName = "Mag";
                            break;
                    }
                }

                var locationGroupVM = new SurveyExportColumnGroupVM() { GroupName = groupName };
                foreach (var column in group.Columns) {
                    var columnVm = new SurveyExportColumnVM(column);
                    ColumnList.Add(columnVm);
                    locationGroupVM.Columns.Add(columnVm);
                }

                LocationColumnList.Groups.Add(locationGroupVM);
            }
        }

        /// <summary>
        /// Returns true after storing the chosen path in Options.Filename and remembering its
        /// folder; returns false if the dialog is dismissed.
        /// </summary>
        private bool GetExportLogFileName() {
            var initialDirectory = AppPath.SurveyExportFolder;
            // A previous export path takes priority over the survey name.
            var initialFileName =
                string.IsNullOrEmpty(_options.Filename) ? _options.SurveyName : _options.Filename;

            var dlg = new SaveFileDialog {
                Title = "Export Log File", Filter = "Text Files (*.txt, *.csv)|*.txt;*.csv|All Files (*.*)|*.*",
                InitialDirectory = initialDirectory, FileName = initialFileName
            };

            // A comma delimiter gives ".csv" and any other delimiter gives ".txt"; for example
            // "C:\Exports\Site1.csv" with a tab delimiter is offered as "Site1.txt".
            var extension = _options.Delimiter == "," ? ".csv" : ".txt";

            initialFileName = Path.ChangeExtension(initialFileName, extension);
            // Only the name part is kept; the folder comes from InitialDirectory.
            dlg.FileName = Path.GetFileName(initialFileName);

            if (dlg.ShowDialog() == true) {
                AppPath.SurveyExportFolder = Path.GetDirectoryName(dlg.FileName);
                _options.Filename = dlg.FileName;

                return true;
            }

            return false;
        }

        #region Relay commands
        [RelayCommand]
        private void AddBaseStationReadings() {
            ShowReadingImportView.Execute(ReadingImportDefinition.BaseStationImportDefinition);
        }
        [RelayCommand]
        private void Generate() {
            // Validation includes the heading-bias panel via its CustomValidation attribute.
            ValidateAllProperties();
            if (HasErrors) {
                User.ShowMessageBox("Correct errors before exporting", "Export Options Invalid");
                return;
            }

            // Lines-only with no ticked lines asks the user; OK widens the export to all readings,
            // and any other answer abandons it.
            if (_options.ReadingFilter == ReadingFilter.LinesOnly && Lines.Count(l => l.IsSelected) == 0) {
                var answer = User.Ask(Question.ExportLogNoSurveyLines);
                if (answer == ModalMessageBox.Ok) {
                    // Change the export to all lines
                    _options.ReadingFilter = ReadingFilter.All;
                }
                else {
                    return;
                }
            }

            if (_options.ReadingFilter == ReadingFilter.TargetsOnly) {
                // A null target list compares unequal to 0, so the prompt is only shown for an
                // empty, non-null list.
                if (_options.Targets?.Count == 0) {
                    var answer = User.Ask(Question.ExportLogNoTargets);
                    if (answer == ModalMessageBox.Ok) {
                        // Change the export to all lines
                        _options.ReadingFilter = ReadingFilter.All;
                    }
                    else {
                        return;
                    }
                }
            }

            // Levelling is kept only for lines-only exports, checked after the prompts above may
            // have switched the filter to all readings.
            _options.IsMagLineLevellingWanted =
                _options.IsMagLineLevellingWanted && _options.ReadingFilter == ReadingFilter.LinesOnly;

            if (GetExportLogFileName()) {
                try {
                    // An existing file is opened exclusively and closed at once; if another
                    // process holds it, IOException shows a message and stops the export before
                    // anything is written.
                    if (File.Exists(_options.Filename)) {
                        using (var fs = File.Open(_options.Filename, FileMode.Open)) {
                            fs.Close();
                        }
                    }
                }
                catch (IOException) {
                    MessageBox.Show(
                        "Could not open file " + _options.Filename + "\r\n" +
                        "Please close this file before attempting to export.", "File in Use", MessageBoxButton.OK,
                        MessageBoxImage.Error);
                    return;
                }

                // Selected columns, their headers and the ticked lines are copied in; the header
                // list is what MergeLoadedOptions later matches against.
                _options.ColumnList = GetSelectedColumns();
                _options.ColumnList.ShowErrors = _options.ShowErrors;
                _options.SelectedColumnsHeaders = _options.ColumnList.Select(col => col.Header).ToList();
                _options.SurveyLines = Lines.Where(slvm => slvm.IsSelected).Select(slvm => slvm.SurveyLine).ToList();

                // Heading-bias settings are taken from the panel only at export time.
                _options.IsHeadingBiasWanted = HeadingBiasPanelViewModel.IsHeadingBiasWanted;
                _options.LineBearing = HeadingBiasPanelViewModel.LineBearing;
                _options.HeadingTolerance = HeadingBiasPanelViewModel.HeadingTolerance;
                _options.LineHeadingBias = HeadingBiasPanelViewModel.LineHeadingBias;
                _options.TieHeadingBias = HeadingBiasPanelViewModel.TieHeadingBias;

                // A cancelled CancellationTokenSource cannot be reset, so each export gets a new
                // one.
                _cancelSource = new CancellationTokenSource();
                _options.Canceller = _cancelSource;

                var progress = new ProgressDialog();
                progress.SetEventAggregator(_eventAggregator);

                // The export command runs before the modal progress dialog is shown; ShowDialog
                // blocks until the dialog closes.
                SurveyCommands.ExportLogCommand.Execute(_options);

                var result = progress.ShowDialog();
                // A false dialog result cancels the export through the token source.
                if (result == false) {
                    _cancelSource.Cancel();
                }

                // Options are saved after the export whether it finished or was cancelled.
                _options.Save();
                AreOptionsSaved = true;
            }
        }

        private SurveyExportColumnList GetSelectedColumns() {
            // Groups whose whole-group flag is true or null get the current lat/long and UTM
            // choices applied before the ticks are read.
            foreach (var group in LocationColumnList.Groups.Where(g => g.IsExportWholeGroupWanted != false)) {
                group.SetExportLatLong(Options.ShowLatLong);
                group.SetExportUTM(Options.ShowUTM);
            }

            // Unticked view models give the columns to drop; matching is by header, so a fresh
            // list of every column loses each column whose header matches an unticked one, e.g. an
            // unticked "Easting" removes the "Easting" column.
            var removeList = ColumnList.Where(vm => vm.IsExportWanted == false).Select(vm => vm.SurveyExportColumn);

            var columns = new SurveyExportColumnList().InitColumnList(_mag.Structure, SeriesController);

            columns.RemoveAll(col => removeList.Select(x => x.Header).Contains(col.Header));

            return columns;
        }

        [RelayCommand]
        private void SelectDelimiter(string delimiter) {
            // The delimiter also decides the export file extension in GetExportLogFileName.
            _options.Delimiter = delimiter;
        }

        [RelayCommand]
        private void SelectReadingFilter(ReadingFilter filter) {
            _options.ReadingFilter = filter;
            // Any filter other than lines-only disables levelling; lines-only re-enables it only
            // for a pod array.
            if (_options.ReadingFilter != ReadingFilter.LinesOnly) {
                AllowMagLineLevelling = false;
            }
            else {
                if (_mag.Structure.MagType == MagType.PodArray) {
                    AllowMagLineLevelling = true;
                }
            }
        }

        [RelayCommand]
        private void SaveOptions() {
            var dlg = new SaveFileDialog() {
                Title = _fileDlgTitle,
                Filter = _fileDlgFilter,
                InitialDirectory = AppPath.GetExportOptionsFolder(),
                AddExtension = true,
                DefaultExt = ".xml",
                OverwritePrompt = true,
                FileName = _optionsFileName
            };

            if (dlg.ShowDialog() == true) {
                // The trimmed path is kept, and its file name becomes the next suggested name.
                _optionsFilePath = dlg.FileName.Trim();
                _optionsFileName = Path.GetFileName(_optionsFilePath);
                // Columns are taken from the current ticks so the saved file matches the screen.
                _options.ColumnList = GetSelectedColumns();
                // Save stores the names of SurveyLines, and lines are re-selected by name when
                // options are loaded, so SurveyLines must hold the ticked lines.
                _options.SurveyLines = Lines.Where(slvm => slvm.IsSelected).Select(slvm => slvm.SurveyLine).ToList();
                _options.Save(_optionsFilePath);
                AreOptionsSaved = true;
            }
        }
        [RelayCommand]
        private void LoadOptions() {
            var dlg = new OpenFileDialog {
                Title = _fileDlgTitle,
                Filter = _fileDlgFilter,
                InitialDirectory = AppPath.GetExportOptionsFolder(),
                Multiselect = false,
                CheckFileExists = true
            };

            if (dlg.ShowDialog() == true) {
                _optionsFilePath = dlg.FileName.Trim();
                // A null result from Load is ignored by MergeLoadedOptions.
                var loadedOptions = SurveyExportOptions.Load(_mag.Structure, SeriesController, _optionsFilePath);
                MergeLoadedOptions(loadedOptions);
            }
        }

        [RelayCommand]
        private void LoadLastOptions() {
            // Load with no path reads the last options; a null result leaves the current options
            // unchanged.
            var loadedOptions = SurveyExportOptions.Load(_mag.Structure, SeriesController);
            MergeLoadedOptions(loadedOptions);
        }

        [RelayCommand]
        private void LoadTrackOptions() {
            // The file name is built from the options' file-name constant, its version and ".xml".
            var loadedOptions = SurveyExportOptions.Load(_mag.Structure, SeriesController,
                SurveyExportOptions.SeeTrackExportOptionsFileName + SurveyExportOptions.Version + ".xml");
            MergeLoadedOptions(loadedOptions);
        }

        private void MergeLoadedOptions(SurveyExportOptions loadedOptions) {
            if (loadedOptions is null) {
                return;
            }
            foreach (var column in ColumnList) {
                // Columns are ticked by header; any column whose header is missing from the saved
                // list is unticked.
                column.IsExportWanted = loadedOptions.SelectedColumnsHeaders.Contains(column.Header);
            }

            // If user changes the mag type before loading options then it is important to change the list of export columns.
            loadedOptions.ColumnList = new SurveyExportColumnList().InitColumnList(_mag.Structure, SeriesController);

            // Ensure delimiter is not empty which would cause no whitespace in exported file. This nullifies
            // the effect of choosing TSV
            if (loadedOptions.Delimiter == "") {
                loadedOptions.Delimiter = " ";
            }

            foreach (var line in Lines) {
                // Lines are re-selected by name, so a line missing from the saved names ends up
                // unticked.
                line.IsSelected = loadedOptions.SelectedSurveyLineNames.Contains(line.LineName);
            }

            // Use a consistent set of targets because they aren't saved to file.
            loadedOptions.Targets = Options.Targets;
            // Use the current survey name, because that isn't saved to file
            loadedOptions.SurveyName = Options.SurveyName;

            // Same levelling rule as SelectReadingFilter, applied to the loaded filter.
            AllowMagLineLevelling = loadedOptions.ReadingFilter == ReadingFilter.LinesOnly &&
                                    _mag.Structure.MagType == MagType.PodArray;

            // Assigning Options runs OnOptionsChanged, which clears AreOptionsSaved, so the flag
            // must be set after this line.
            Options = loadedOptions;
            AreOptionsSaved = true;
            // The applied state comes from the current base station, not from the loaded file.
            IsBaseStationCorrectionApplied = _baseStation.IsBaseStationDataApplied;
        }

        [RelayCommand]
        private void TryClose() {
            // Raises the same close request as a survey reload.
            RequestClose?.Invoke(this, EventArgs.Empty);
        }

        [RelayCommand]
        private void Cancel() {
            // Cancels only the source of the latest export; Generate creates a new one per run.
            _cancelSource.Cancel();
        }

        

        [RelayCommand]
        private void SetExportLatLong(bool exportLatLong) {

            // Each location group applies the lat/long choice through its own command.
            foreach (var group in LocationColumnList.Groups) {
                group.SetExportLatLongCommand.Execute(exportLatLong);
            }
        }

        [RelayCommand]
        private void SetExportUTM(bool exportUTM) {
            // Each location group applies the UTM choice through its own command.
            foreach (var group in LocationColumnList.Groups) {
                group.SetExportUTMCommand.Execute(exportUTM);
            }
        }
    }

    #endregion
}
