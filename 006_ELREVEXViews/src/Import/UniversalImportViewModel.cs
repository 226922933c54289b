/*
 * Drives a delimited-file import of survey readings. The user picks a file, a delimiter and the
 * header and data start rows. From those settings the code builds a raw line preview, a list of
 * CSV headers and parsed preview records. The user then maps columns to properties of reading
 * value objects, by hand or from presets loaded as JSON from embedded resources and the import
 * options folder. On Import it turns the mapped columns into CsvHelper class maps, checks dates, a
 * sample row and filters, then runs ImportMagReadingCsvHelper.Execute on a worker task behind a
 * modal progress dialog. FilePath, SelectedDelimiter, HasHeader, HeaderStartRow and DataStartRow
 * are shared by CreateConfig and every reader. A change to any of them clears
 * _lastKnownFileWriteTime and rebuilds the preview, and a Test command generates CSV files and
 * imports each one.
 */
namespace ELREVEX.Views.Import;

using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.Configuration.Attributes;
using CsvHelper.TypeConversion;
using Infrastructure;
using Infrastructure.Commands;
using static Infrastructure.Commands.SurveyCommands;
using Infrastructure.Events;
using Infrastructure.ExtensionMethods;
using Infrastructure.Import;
using Infrastructure.Help;
using Infrastructure.Logging;
using Infrastructure.VO;
using Model;
using Prism.Events;
using Unity;
using Views.Dialogs;
using Views.Dialogs.LaybackDistance;
using Views.Import.ClassMaps;
using Views.Import.Collections;
using Views.Import.Columns;
using Views.Import.DestinationOptions;
using Views.Import.Exceptions;
using Views.Import.Filters;
using Views.Import.Formats;
using Views.Import.Presets;
using Views.Import.Properties;
using Views.Import.TypeConverters;
using Views.Import.Wizard;
using Views.Layback;
using File = System.IO.File;
using ValidationException = System.ComponentModel.DataAnnotations.ValidationException;
using StreamReader = System.IO.StreamReader;


public partial class UniversalImportViewModel : ObservableValidator
{
    /// <summary>
    /// Running state for generated test files. Test sets these counters and positions back to zero,
    /// and GenerateTestFile advances them once per written row.
    /// </summary>
    private int testFileIndex = 0;
    private int dummyValue = 0;
    private double _latposition = 0;
    private double _lonposition = 0;
    /// <summary>
    /// lineDateTime supplies the timestamps written into test rows and moves on by one second per
    /// row. testDateTimeMin and testDateTimeMax become the date, date-only and time-only filter
    /// bounds in GenerateAndGroupTestColumns.
    /// </summary>
    private DateTime lineDateTime = new(2024, 1, 30);
    private DateTime testDateTimeMin = new(2024, 1, 30);
    private DateTime testDateTimeMax = new(2025, 1, 30);
    /// <summary>
    /// Format strings given to the stand-alone date and time columns that TestAll pairs with the
    /// column under test.
    /// </summary>
    private string defaultDateFormat = "dd-MM-yyyy";
    private string defaultTimeFormat = "HH:mm:ss.fff";
    private readonly IUnityContainer _container;
    /// <summary>
    /// _mag.Structure feeds the destination options and the default layback, and _mag and _gps
    /// reading counts are logged around each test import.
    /// </summary>
    private readonly IMag _mag;
    private readonly IGPS _gps;
    private readonly IEventAggregator _eventAggregator;
    private readonly ILaybackHistory _laybackHistory;
    private readonly ISurvey _survey;
    /// <summary>
    /// Created anew for each import. Its Progress and its cancellation token are handed to the
    /// import arguments, and the token decides whether the post-import reset runs.
    /// </summary>
    private ProgressReporterDialog? _progressDialog;
    /// <summary>
    /// The survey database this view model was last built for. OnSurveyChanged compares against it
    /// so that a reload of the same database leaves the current mapping alone.
    /// </summary>
    private string _dbName;

    /// <summary>
    /// Feeds CsvConfiguration.HasHeaderRecord and decides whether HeaderStartRow is treated as a
    /// header. OnHasHeaderChanged revalidates DataStartRow and rebuilds the preview.
    /// </summary>
    [ObservableProperty] private bool _hasHeader;

    /// <summary>
    /// Row numbers here count from 1, like the LineNumber given to raw preview lines, so the
    /// default of 2 expects one header line. The custom validator reads the instance's current
    /// values.
    /// </summary>
    [ObservableProperty]
    [CustomValidation(typeof(UniversalImportViewModel), nameof(ValidateDataStartRow))]
    private int _dataStartRow = 2;

    /// <summary>
    /// Optional fixed date for files without a date column. Import passes it as a DateOnly, and
    /// ValidateDateTime counts it as a mapped date.
    /// </summary>
    [ObservableProperty] private DateTime? _startDate;

    /// <summary>
    /// Shift passed to the import as TimeOffset. ResetAfterImportCompleted clears it so the next
    /// import does not inherit it.
    /// </summary>
    [ObservableProperty] private TimeSpan _dateTimeOffset;

    /// <summary>
    /// Recomputed in SetPropInfoList from whether any visible class map type derives from
    /// ReadingVO.
    /// </summary>
    [ObservableProperty] private bool _useFlagFilters;

    [ObservableProperty] private double _laybackDistance;

    [ObservableProperty] private double _laybackOffset;

    /// <summary>
    /// Entered as a zone number. GetUtmZone combines it with IsUtmNorth into a signed value, and
    /// Import sends -1 when it is empty.
    /// </summary>
    [ObservableProperty] private int? _utmZone;

    [ObservableProperty] private bool _importMagReadings;

    [ObservableProperty] private bool _importGpsReadings;

    [ObservableProperty] private bool _useLatLong;

    [ObservableProperty] private bool _useUtm;

    [ObservableProperty] private ImportColumnViewModel _selectedColumn;

    [ObservableProperty] private string _filePath;

    [ObservableProperty] private bool _hasComments;

    /// <summary>
    /// Order matters: the three collections must exist before InitPropsFromStructure fills them.
    /// The CollectionChanged handler is attached first, so filling destination options already
    /// recomputes PropInfoVMs. Presets load last. PresetList[0] is always the "&lt;new&gt;" entry,
    /// and assigning it runs OnSelectedPresetChanged, which builds the preview for the still empty
    /// FilePath.
    /// </summary>
    public UniversalImportViewModel(IUnityContainer container, IMag mag, IGPS gps, IEventAggregator eventAggregator,
        ILaybackHistory laybackHistory, ISurvey survey)
    {
        _container = container;
        _mag = mag;
        _gps = gps;
        _eventAggregator = eventAggregator;
        _laybackHistory = laybackHistory;
        _survey = survey;
        _dbName = survey.DatabaseName;

        InitLaybackFromStructure();

        DestinationOptionVMs = new DestinationOptionCollection();
        DestinationOptionVMs.CollectionChanged += DestinationOptionCollection_CollectionChanged;

        ClassMapViewModelCollection = new DistinctClassMapViewModelCollection();
        PropInfoVMs = new DistinctPropertyViewModelCollection();
        InitPropsFromStructure();
        SubscribeToEvents();

        LoadPresetListFromFolder();
        SelectedPreset = PresetList[0];
    }

    /// <summary>
    /// Rebuilds the destination options, class maps and property list from the current mag
    /// structure, or leaves them untouched when there is none. The three fixed class maps go in
    /// before the per-option maps, and that order carries through to PropInfoVMs. AddDistinct keeps
    /// a class map that several options share to one entry.
    /// </summary>
    private void InitPropsFromStructure()
    {
        if (_mag.Structure == null)
        {
            return;
        }

        DestinationOptionVMs.Clear();
        ClassMapViewModelCollection.Clear();
        PropInfoVMs.Clear();
        DestinationOptionVMs.InitPropsFromStructure(_mag.Structure);
        ClassMapViewModelCollection.AddDistinct(_readingClassMapViewModel);
        ClassMapViewModelCollection.AddDistinct(_importLineClassMapViewModel);
        ClassMapViewModelCollection.AddDistinct(_magResponseClassMapViewModel);
        foreach (var option in DestinationOptionVMs)
        {
            foreach (var classMapViewModel in option.ClassMapViewModelCollection)
            {
                ClassMapViewModelCollection.AddDistinct(classMapViewModel);
            }
        }

        SetPropInfoList();
    }

    /// <summary>
    /// The layback starts at the structure's default distance with no offset. The dialog or the
    /// layback history can replace both values later.
    /// </summary>
    private void InitLaybackFromStructure()
    {
        LaybackDistance = _mag.Structure.DefaultLayback;
        LaybackOffset = 0;
    }

    /// <summary>
    /// Clears the per-file time settings and the UTM zone after a finished import. The view model
    /// can then be reused for another file without carrying them over.
    /// </summary>
    private void ResetAfterImportCompleted()
    {
        DateTimeOffset = default;
        StartDate = default;
        TimeZone = TimeZoneInfo.Utc;
        UtmZone = default;
    }

    /// <summary>
    /// Any add, remove or reset in the destination options changes which class maps are visible.
    /// The flattened property list is therefore rebuilt.
    /// </summary>
    private void DestinationOptionCollection_CollectionChanged(object? sender,
        System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        SetPropInfoList();
    }

    /// <summary>
    /// Shows the mag and GPS reading properties, the fixed reading, import-line and mag-response
    /// maps and the adjustment page, and hides the guide-line properties.
    /// </summary>
    public void SetMagAndGpsImportMode()
    {
        DestinationOptionVMs.MagReadingOption.ShowProperties = true;
        DestinationOptionVMs.GpsReadingOption.ShowProperties = true;
        DestinationOptionVMs.GuideLineOption.ShowProperties = false;
        _magResponseClassMapViewModel.IsVisible = true;
        _importLineClassMapViewModel.IsVisible = true;
        _magResponseClassMapViewModel.IsVisible = true;
        _readingClassMapViewModel.IsVisible = true;
        ShowAdjustmentPage = true;
    }

    /// <summary>
    /// The reverse of SetMagAndGpsImportMode: only guide-line properties are shown, and the fixed
    /// reading maps and the adjustment page are hidden.
    /// </summary>
    public void SetGuideLineImportMode()
    {
        DestinationOptionVMs.MagReadingOption.ShowProperties = false;
        DestinationOptionVMs.GpsReadingOption.ShowProperties = false;
        DestinationOptionVMs.GuideLineOption.ShowProperties = true;

        _magResponseClassMapViewModel.IsVisible = false;
        _importLineClassMapViewModel.IsVisible = false;
        _magResponseClassMapViewModel.IsVisible = false;
        _readingClassMapViewModel.IsVisible = false;
        ShowAdjustmentPage = false;
    }

    private void SubscribeToEvents()
    {
        _eventAggregator.GetEvent<ReloadSurveyEvent>().Subscribe(OnSurveyChanged);
    }

    /// <summary>
    /// Notifications sent before a load, and reloads of the database already shown, are ignored.
    /// Otherwise FilePath is emptied, which through OnFilePathChanged resets the preview. The
    /// mag/GPS flags and _selectedPreset are written through their backing fields, so their change
    /// hooks and notifications do not run. Structure-based state and presets are then rebuilt, the
    /// first listed preset ("&lt;new&gt;") is chosen with a fallback, marked clean, and the preview
    /// is reset.
    /// </summary>
    private void OnSurveyChanged(ReloadSurveyEventArgs args)
    {
        if (args.IsBeforeLoad)
        {
            return;
        }

        if (_dbName == _survey.DatabaseName)
        {
            return;
        }

        _dbName = _survey.DatabaseName;
        FilePath = string.Empty;
        _importMagReadings = false;
        _importGpsReadings = false;
        _selectedPreset = new ImporterSettingsViewModel(new ImporterSettings { Name = "<new>" });

        InitPropsFromStructure();
        InitLaybackFromStructure();
        LoadPresetListFromFolder();

        _selectedPreset = PresetList.FirstOrDefault(new ImporterSettingsViewModel(new ImporterSettings { Name = "<new>" }));
        _selectedPreset.IsDirty = false;

        ResetPreviewCommand.Execute(null);
    }

    #region Commands

    /// <summary>
    /// The view model only raises RequestCreatePreview. Building the preview is left to whoever
    /// handles the event.
    /// </summary>
    [RelayCommand]
    private void CreatePreview()
    {
        RequestCreatePreview?.Invoke(this, EventArgs.Empty);
    }

    #endregion

    #region Validation

    /// <summary>
    /// Every reader checks this first. An empty path or a path to a missing file means no raw
    /// lines, no headers and no records.
    /// </summary>
    private bool FilePathIsUsable()
    {
        return !FilePath.IsNullOrEmpty() && File.Exists(FilePath);
    }

    /// <summary>
    /// Static so CustomValidation can call it. It ignores the passed value and reads the instance.
    /// Example: HasHeader with HeaderStartRow 3 fails when DataStartRow is 3 and passes when it is
    /// 4. Without a header any value passes.
    /// </summary>
    public static ValidationResult? ValidateDataStartRow(int dataStartRow, ValidationContext context)
    {
        var instance = (UniversalImportViewModel)context.ObjectInstance;
        if (instance.HasHeader && instance.HeaderStartRow >= instance.DataStartRow)
        {
            return new ValidationResult("Data must start after the header");
        }

        return ValidationResult.Success;
    }

    #endregion

    #region Data Start

    [RelayCommand]
    private void ClearStartDate()
    {
        StartDate = null;
    }

    #endregion

    /// <summary>
    /// Sign encodes the hemisphere, and the entered sign is discarded by Math.Abs. Example: UtmZone
    /// -33 with IsUtmNorth true gives 33. Zone 33 with IsUtmNorth false gives -33. No zone gives
    /// null.
    /// </summary>
    protected int? GetUtmZone()
    {
        if (UtmZone == null)
        {
            return null;
        }

        return Math.Abs(UtmZone.Value) * (IsUtmNorth ? 1 : -1);
    }

    #region Destination

    public DestinationOptionCollection DestinationOptionVMs { get; }

    public DistinctClassMapViewModelCollection ClassMapViewModelCollection { get; }
    public DistinctPropertyViewModelCollection PropInfoVMs { get; }

    /// <summary>
    /// Filled once from the zones known to the operating system when the view model is created.
    /// </summary>
    public ObservableCollection<TimeZoneInfo> TimeZones { get; } =
        new(TimeZoneInfo.GetSystemTimeZones());

    /// <summary>
    /// Passed to the import as TimeZoneInfo. UTC is both the default and the value restored after a
    /// finished import.
    /// </summary>
    [ObservableProperty] private TimeZoneInfo _timeZone = TimeZoneInfo.Utc;

    /// <summary>
    /// These exclusion flags are copied as-is into AsyncImportArgs. This class does not read them
    /// otherwise.
    /// </summary>
    [ObservableProperty] private bool _excludeIfNotLocked = true;

    [ObservableProperty] private bool _excludeGradientConditionFlag = true;

    [ObservableProperty] private bool _excludePoorReadingFlag = true;

    [ObservableProperty] private bool _excludeWeakSignalFlag = true;
    [ObservableProperty] private bool _excludeMistunedFlag = true;

    [ObservableProperty] private bool _isUtmNorth = true;

    /// <summary>
    /// Each of the four assignments below uses the same test: is any visible class map's type
    /// derived from ReadingVO. The loop then walks class maps in order. Properties of visible maps
    /// are inserted at a running position i, and properties of hidden maps are removed. Example: A
    /// visible (a1, a2), B hidden (b1), C visible (c1) places a1 at 0, a2 at 1 and c1 at 2, and
    /// removes b1.
    /// </summary>
    private void SetPropInfoList()
    {
        _readingClassMapViewModel.IsVisible =
            ClassMapViewModelCollection.Any(classMapViewModel =>
                classMapViewModel.ClassMap.ClassType.IsSubclassOf(typeof(ReadingVO)) &&
                classMapViewModel.IsVisible);
        _importLineClassMapViewModel.IsVisible =
            ClassMapViewModelCollection.Any(classMapViewModel =>
                classMapViewModel.ClassMap.ClassType.IsSubclassOf(typeof(ReadingVO)) &&
                classMapViewModel.IsVisible);
        _magResponseClassMapViewModel.IsVisible =
            ClassMapViewModelCollection.Any(classMapViewModel =>
                classMapViewModel.ClassMap.ClassType.IsSubclassOf(typeof(ReadingVO)) &&
                classMapViewModel.IsVisible);
        UseFlagFilters =
            ClassMapViewModelCollection.Any(classMapViewModel =>
                classMapViewModel.ClassMap.ClassType.IsSubclassOf(typeof(ReadingVO)) &&
                classMapViewModel.IsVisible);

        var i = 0;
        foreach (var classMap in ClassMapViewModelCollection)
        {
            foreach (var propInfoVm in classMap.PropViewModelCollection)
            {
                if (classMap.IsVisible)
                {
                    // i still advances when InsertDistinct adds nothing, so it can run past the
                    // end. It is pulled back to Count because Insert beyond the end is out of
                    // range.
                    if (i > PropInfoVMs.Count)
                    {
                        i = PropInfoVMs.Count;
                    }

                    PropInfoVMs.InsertDistinct(i, propInfoVm);
                    i++;
                }
                else
                {
                    PropInfoVMs.Remove(propInfoVm);
                }
            }
        }

        // Built from the two fixed maps whether they are visible or not. The date and time
        // properties are therefore always offered.
        DateTimePropCollection = new DistinctPropertyViewModelCollection(_readingClassMapViewModel.PropViewModelCollection
            .Concat(_importLineClassMapViewModel.PropViewModelCollection));

        // Matches ReflectedType exactly against five sensor types. A property whose PropInfo was
        // obtained through a type derived from one of them is not included.
        MagReadingPropCollection = new DistinctPropertyViewModelCollection(PropInfoVMs.Where(x =>
            x.PropInfo.ReflectedType == typeof(MagReadingVO) ||
            x.PropInfo.ReflectedType == typeof(MagSensorReadingVO) ||
            x.PropInfo.ReflectedType == typeof(AltimeterReadingVO) ||
            x.PropInfo.ReflectedType == typeof(DepthSensorReadingVO) ||
            x.PropInfo.ReflectedType == typeof(TiltSensorReadingVO)));
    }

    #endregion

    #region Import File Settings

    /// <summary>
    /// Remembers the chosen folder for next time. Assigning FilePath already resets the preview
    /// through OnFilePathChanged. The final ResetPreview also runs when the dialog is cancelled.
    /// </summary>
    [RelayCommand]
    private void SelectFile()
    {
        var openFileDialog = new Microsoft.Win32.OpenFileDialog
        {
            Title = "File Location",
            CheckFileExists = true,
            InitialDirectory = AppPath.MagReadingImportFolder,
            Filter = "Delimited File|*.csv;*.txt;*.log|All Files|*.*"
        };
        var showDialog = openFileDialog.ShowDialog();
        if (showDialog.HasValue && showDialog.Value)
        {
            AppPath.MagReadingImportFolder = Path.GetDirectoryName(openFileDialog.FileName);
            FilePath = openFileDialog.FileName;
        }

        ResetPreviewCommand.Execute(null);
    }

    #endregion

    #region Import Preview DataGrid Settings

    /// <summary>
    /// The order is required: raw lines first, then headers, then records. LoadPreset comes last
    /// because preset mapping matches column names against CsvHeaders.
    /// </summary>
    [RelayCommand]
    private async Task ResetPreview()
    {
        await GetSourceLines();
        ResetCsvHeaders();
        ResetCsvRecords();
        LoadPreset(SelectedPreset);
    }

    #endregion

    #region Layback

    /// <summary>
    /// Wraps the current distance and offset in a change record dated at the SQL minimum with
    /// Applied set to now, so the dialog can edit it. Apply and history buttons are hidden. Values
    /// are copied back only when the dialog returns true.
    /// </summary>
    [RelayCommand]
    private void ShowLaybackDialog()
    {
        var currentLaybackChange = new LaybackChangeVO(Utils.SQLMinDate, LaybackDistance, LaybackOffset)
        {
            Applied = DateTime.UtcNow
        };

        var dialog = _container.Resolve<LaybackDistanceView>();
        dialog.SetMode(DialogMode.NoChange);
        dialog.IsSettingCurrent = false;
        dialog.ViewModel = new LaybackChangeVM(currentLaybackChange);
        dialog.ApplyButton.Visibility = Visibility.Collapsed;
        dialog.ShowHistoryButton.Visibility = Visibility.Collapsed;

        var result = dialog.ShowDialog();
        if (result.HasValue && result.Value)
        {
            LaybackDistance = dialog.ViewModel.LaybackChangeVO.Distance;
            LaybackOffset = dialog.ViewModel.LaybackChangeVO.Offset;
        }
    }

    /// <summary>
    /// Takes distance and offset from the layback history's latest or current entry. Nothing in
    /// this class calls it.
    /// </summary>
    private void UpdateLaybackProperties()
    {
        var lastKnownChange = _laybackHistory.LastOrCurrent;
        LaybackDistance = lastKnownChange.Distance;
        LaybackOffset = lastKnownChange.Offset;
    }

    #endregion

    #region Raw Preview Data

    /// <summary>
    /// Hidden in guide-line mode and shown in mag/GPS mode.
    /// </summary>
    [ObservableProperty] private bool _showAdjustmentPage = true;

    [ObservableProperty] private string _selectedDelimiter = ",";

    [ObservableProperty] private int _headerStartRow = 1;

    /// <summary>
    /// Display name mapped to the delimiter string, which becomes SelectedDelimiter and then
    /// CsvConfiguration.Delimiter.
    /// </summary>
    [ObservableProperty] private ObservableCollection<KeyValuePair<string, string>> _delimiters =
        new()
        {
            new KeyValuePair<string, string>("Comma", ","),
            new KeyValuePair<string, string>("Semicolon", ";"),
            new KeyValuePair<string, string>("Space", " "),
            new KeyValuePair<string, string>("Tab", "\t")
        };

    [ObservableProperty]
    private DistinctImportColumnViewModelCollection _columnVMs = new();

    [ObservableProperty] private ObservableCollection<CsvHeader> _csvHeaders = new();

    [ObservableProperty] private ObservableCollection<object> _csvRecords = new();
    /// <summary>
    /// Caps both the raw line list and the parsed preview records. Changing it forces a file
    /// re-read through the cleared write-time stamp.
    /// </summary>
    [ObservableProperty] private int _rawSourceLineCount = 25;

    [ObservableProperty] private ObservableCollection<int> _rawSourceLineCountList = new()
        { 25, 50, 100, 250, 1000, 5000, 10000 };

    [ObservableProperty] private ObservableCollection<SourceLineViewModel> _rawSourceLines = new ();

    /// <summary>
    /// Fixed class map for the combined date-and-time column: one ReadingVO.ReadingTime property
    /// with time format help and a filter. TestAll copies its first property for its own date-time
    /// column.
    /// </summary>
    public ClassMapViewModel _readingClassMapViewModel = new()
    {
        ClassMap = new ReadingClassMap(),
        PropViewModelCollection = new DistinctPropertyViewModelCollection
        {
            new(typeof(ReadingVO).GetProperty(nameof(ReadingVO.ReadingTime))!, "Date & Time")
            {
                HelpId = HelpId.TimeFormats,
                Filter = new FilterVM(true)
            }
        }
    };

    public ClassMapViewModel _importLineClassMapViewModel = new ImportLineClassMapViewModel();
    /// <summary>
    /// Write time of the file at the last raw read. MinValue never equals a real stamp here, so
    /// setting it forces the next GetSourceLines to re-read.
    /// </summary>
    private DateTime _lastKnownFileWriteTime = DateTime.MinValue;
    /// <summary>
    /// Counts the raw preview reads, so a read overtaken by a newer one stops adding lines.
    /// </summary>
    private int _sourceLinesReadCount;

    /// <summary>
    /// Fixed class map holding only the mag response string property, shown and hidden together
    /// with the reading map.
    /// </summary>
    public ClassMapViewModel _magResponseClassMapViewModel = new()
    {
        ClassMap = new MagResponseClassMap(),
        PropViewModelCollection = new DistinctPropertyViewModelCollection
        {
            new(typeof(MagResponseStringVO).GetProperty(nameof(MagResponseStringVO.MagResponseString))!,
                "Mag Response String")
            {
                Filter = new FilterVM(true)
            }
        }
    };

    public DistinctPropertyViewModelCollection DateTimePropCollection { get; private set; } = new();

    [ObservableProperty] private ObservableCollection<ImportColumnViewModel> _magReadingColumnViewModelCollection = new();
    public DistinctPropertyViewModelCollection MagReadingPropCollection { get; private set; } = new();

    #endregion

    #region Raw Data

    /// <summary>
    /// Offered choices for the comment marker. Changing the selection re-parses the preview
    /// records.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<KeyValuePair<string, string>> _commentDelimiters = new()
    {
        new KeyValuePair<string, string>("Forward Slash", "/"),
        new KeyValuePair<string, string>("Back Slash", "\\"),
    };

    [ObservableProperty] private string _selectedCommentDelimiter = "/";

    partial void OnSelectedCommentDelimiterChanged(string value)
    {
        ResetCsvRecords();
    }

    #endregion

    #region Mapping Options

    /// <summary>
    /// A new delimiter changes every split, so the whole preview pipeline is rebuilt.
    /// </summary>
    partial void OnSelectedDelimiterChanged(string value)
    {
        OnPresetHeaderInformationChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// Turning the header on can make the current DataStartRow invalid, so it is revalidated before
    /// the rebuild.
    /// </summary>
    partial void OnHasHeaderChanged(bool value)
    {
        ValidateProperty(DataStartRow, nameof(DataStartRow));
        OnPresetHeaderInformationChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// Keeps the data start below the header. Example: with a header, moving it to row 5 while data
    /// starts at 4 sets DataStartRow to 6. That assignment runs OnDataStartRowChanged and its own
    /// rebuild before this method's rebuild.
    /// </summary>
    partial void OnHeaderStartRowChanged(int value)
    {
        if (HasHeader && value >= DataStartRow)
        {
            DataStartRow = value + 1;
        }

        OnPresetHeaderInformationChanged(this, EventArgs.Empty);
    }

    partial void OnDataStartRowChanged(int value)
    {
        ValidateProperty(DataStartRow, nameof(DataStartRow));
        OnPresetHeaderInformationChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// Clears the write-time stamp so GetSourceLines re-reads. GetSourceLines is not awaited: it
    /// runs up to its first ReadAsync and fills the remaining lines later, and
    /// _sourceLinesReadCount lets a newer call take over. Headers are rebuilt before LoadPreset
    /// because column matching looks names up in CsvHeaders.
    /// </summary>
    private void OnPresetHeaderInformationChanged(object? sender, EventArgs e)
    {
        _lastKnownFileWriteTime = DateTime.MinValue;
        GetSourceLines();
        ResetCsvHeaders();
        LoadPreset(_selectedPreset);
        ResetCsvRecords();
    }

    /// <summary>
    /// A mapping change does not change how rows are split, so only the parsed records are
    /// refreshed.
    /// </summary>
    private void OnPresetMappingColumnsChanged(object? sender, EventArgs e)
    {
        ResetCsvRecords();
    }

    #endregion

    #region Presets

    /// <summary>
    /// The first entry is always the "&lt;new&gt;" placeholder added by LoadPresetListFromFolder.
    /// Embedded presets follow, then files from the import options folder.
    /// </summary>
    [ObservableProperty] private ObservableCollection<ImporterSettingsViewModel> _presetList = new();
    [ObservableProperty] private ImporterSettingsViewModel _selectedPreset = new(new ImporterSettings { Name = "<new>" });

    [ObservableProperty] private string _presetFilePath = string.Empty;

    /// <summary>
    /// Detaches from the outgoing preset so its later edits no longer rebuild this preview. Columns
    /// are emptied so the incoming preset's mapping does not start from stale entries.
    /// </summary>
    partial void OnSelectedPresetChanging(ImporterSettingsViewModel value)
    {
        if (_selectedPreset != null)
        {
            _selectedPreset.HeaderInformationChangedEvent -= OnPresetHeaderInformationChanged;
            _selectedPreset.MappingColumnsChangedEvent -= OnPresetMappingColumnsChanged;
        }

        ColumnVMs = new DistinctImportColumnViewModelCollection();
    }

    /// <summary>
    /// A null selection is ignored. Otherwise the preview is rebuilt and the mapping applied, and
    /// only then are the change handlers attached, so the initial load does not trigger them.
    /// </summary>
    partial void OnSelectedPresetChanged(ImporterSettingsViewModel value)
    {
        if (value == null)
        {
            return;
        }

        GetSourceLines();
        ResetCsvHeaders();
        LoadPreset(SelectedPreset);
        _selectedPreset.HeaderInformationChangedEvent += OnPresetHeaderInformationChanged;
        _selectedPreset.MappingColumnsChangedEvent += OnPresetMappingColumnsChanged;
    }

    /// <summary>
    /// Rebuilds the list in three steps: the "&lt;new&gt;" placeholder, every embedded resource
    /// whose name contains "Import.Presets", then every file in the import options folder whatever
    /// its extension. A preset that fails to read or parse is written to the console and skipped. A
    /// folder preset with no name takes its file name.
    /// </summary>
    private void LoadPresetListFromFolder()
    {
        PresetList.Clear();
        PresetList.Add(new ImporterSettingsViewModel(new ImporterSettings {Name = "<new>"}));

        var assembly = Assembly.GetExecutingAssembly();
        foreach (var resource in assembly.GetManifestResourceNames().Where(x => x.Contains("Import.Presets")))
        {
            try
            {
                using var stream = assembly.GetManifestResourceStream(resource);
                using var reader = new StreamReader(stream!);
                var preset = JsonSerializer.Deserialize<ImporterSettings>(reader.ReadToEnd());
                PresetList.Add(new ImporterSettingsViewModel(preset));
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
            }
        }

        foreach (var file in Directory.EnumerateFiles(AppPath.GetImportOptionsFolder()))
        {
            try
            {
                var preset = JsonSerializer.Deserialize<ImporterSettings>(File.ReadAllText(file));
                if (preset.Name.IsNullOrEmpty())
                {
                    preset.Name = Path.GetFileNameWithoutExtension(file);
                }

                PresetList.Add(new ImporterSettingsViewModel(preset));
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
            }
        }
    }

    /// <summary>
    /// Stores one ImportColumnPreset for each column that has a target property and a named source
    /// header. DistinctBy keeps the first column per property. The converter name prefers the
    /// property's converter, then the format's, else "". After writing, the list is reloaded and
    /// the preset with the saved name is reselected. A write failure shows a message and leaves the
    /// list as it was.
    /// </summary>
    [RelayCommand]
    private void SaveSelectedPreset()
    {
        var saveFileDialog = new Microsoft.Win32.SaveFileDialog
        {
            Title = "File Location",
            Filter = "Mapping Template|*.json",
            InitialDirectory = AppPath.GetImportOptionsFolder()
        };

        var dialogResult = saveFileDialog.ShowDialog();
        if (!dialogResult.HasValue || !dialogResult.Value)
        {
            return;
        }

        // The preset takes the chosen file's name without extension. That name is also what the
        // reselection after reloading looks for.
        var presetName = Path.GetFileNameWithoutExtension(saveFileDialog.SafeFileName);

        var importPresets = new List<ImportColumnPreset>();
        foreach (var c in ColumnVMs.Where(icvm => icvm.VoPropertyInfo != null && !string.IsNullOrEmpty(icvm.SourceCSVHeader?.Name)).DistinctBy(icvm => icvm.VoPropertyInfo))
        {
            importPresets.Add(new ImportColumnPreset
            {
                TypeName = c.VoPropertyInfo?.PropInfo.ReflectedType?.FullName,
                PropertyName = c.VoPropertyInfo?.Name,
                SourceColumnName = c.SourceCSVHeader?.Name,
                FormatName = c.FormatVM.Name,
                FormatString = c.FormatVM.CustomFormatString,
                FormatConverterName = c.VoPropertyInfo?.Converter?.GetType().FullName ?? c.FormatVM.Converter?.GetType().FullName ?? "",
                Max = c.VoPropertyInfo.Filter.Max,
                Min = c.VoPropertyInfo.Filter.Min
            });
        }

        SelectedPreset.Columns = importPresets;
        SelectedPreset.Name = presetName;

        try
        {
            File.WriteAllText(saveFileDialog.FileName, SelectedPreset.Serialize());
            PresetFilePath = saveFileDialog.FileName;
        }
        catch (Exception)
        {
            MessageBox.Show("Unable to save");
            return;
        }

        LoadPresetListFromFolder();
        var existingPreset = PresetList.FirstOrDefault(x => x.Name == presetName);
        if (existingPreset != null)
        {
            SelectedPreset = existingPreset;
        }
    }

    /// <summary>
    /// Re-matches the selected preset's stored columns against the current properties and headers,
    /// then refreshes the preview records.
    /// </summary>
    [RelayCommand]
    private void ReloadCurrentPreset()
    {
        InitializeDefaultColumnsFromPreset(SelectedPreset);
        ResetCsvRecords();
    }

    private void LoadPreset(ImporterSettingsViewModel preset)
    {
        if (preset == null)
        {
            return;
        }

        LoadPresetColumnMappings(preset);
    }

    /// <summary>
    /// A preset with no stored columns gets one unmapped column per CSV header. The first load of a
    /// preset builds its column view models. Later loads only re-point the existing ones at current
    /// headers and formats.
    /// </summary>
    private void LoadPresetColumnMappings(ImporterSettingsViewModel preset)
    {
        if (preset == null || !preset.Columns.Any())
        {
            ResetMappingColumns();
            return;
        }

        if (!preset.IsImportColumnCollectionInitialized)
        {
            InitializeDefaultColumnsFromPreset(preset);
        }
        else
        {
            LoadColumnsFromPreset(preset);
        }
    }

    /// <summary>
    /// Handles each stored (property, type) pair once. The property must match by type full name
    /// and name. A property whose converter is a DefaultTypeConverter must also match the stored
    /// converter name. Pairs with no match are skipped. An existing column view model for the
    /// property is reused, from the current columns first, then the preset's; otherwise a new one
    /// is made. ColumnVMs ends up as the preset's own collection, so later edits land in the
    /// preset.
    /// </summary>
    public void InitializeDefaultColumnsFromPreset(ImporterSettingsViewModel preset)
    {
        var newMatchingColumns = new List<ImportColumnViewModel>();
        foreach (var column in preset.Columns.DistinctBy(x => new { PropertyName = x.PropertyName, TypeName = x.TypeName }))
        {
            var propInfo = PropInfoVMs.FirstOrDefault(propInfoVm =>
                propInfoVm.PropInfo.ReflectedType?.FullName == column.TypeName &&
                propInfoVm.Name == column.PropertyName &&
                (propInfoVm.Converter is not DefaultTypeConverter ||
                 propInfoVm.Converter?.GetType().FullName == column.FormatConverterName));
            if (propInfo == null)
            {
                continue;
            }

            var icvm = ColumnVMs.FirstOrDefault(item => new PropertyInfoViewModelComparer().Equals(item.VoPropertyInfo, propInfo)) ??
                       preset.ColumnsViewModelCollection.FirstOrDefault(item => new PropertyInfoViewModelComparer().Equals(item.VoPropertyInfo, propInfo));
            if (icvm == null)
            {
                icvm = new ImportColumnViewModel
                {
                    VoPropertyInfo = propInfo
                };
            }

            newMatchingColumns.Add(icvm);

            // Header names match ignoring spaces and case. Example: a stored "Mag Field" matches a
            // file header "magfield" or "MAG FIELD".
            var sourceNameNoSpace = column.SourceColumnName.Replace(" ", "");
            var csvHeader = CsvHeaders.FirstOrDefault(x => x.Name.Replace(" ", "").Equals(sourceNameNoSpace, StringComparison.OrdinalIgnoreCase));
            if (csvHeader != null)
            {
                icvm.SourceCSVHeader = csvHeader;
            }

            if (!string.IsNullOrEmpty(column.FormatName))
            {
                // A stored format matches by name plus either the same custom string or the same
                // converter type. An unknown "Custom" format is recreated and inserted before the
                // last option, for example at index 3 of four options, or 0 when there are none.
                // Any other unknown name falls back to the first option.
                var format = icvm.FormatOptions.FirstOrDefault(x =>
                    x.Name == column.FormatName &&
                    (x.CustomFormatString == column.FormatString ||
                     x.Converter?.GetType().FullName == column.FormatConverterName));
                if (format == null)
                {
                    if (column.FormatName == "Custom")
                    {
                        format = new FormatVM
                        {
                            Name = column.FormatName,
                            CustomFormatString = column.FormatString ?? ""
                        };
                        icvm.FormatOptions.Insert(Math.Max(0, icvm.FormatOptions.Count - 1), format);
                    }
                    else
                    {
                        format = icvm.FormatOptions[0];
                    }
                }

                icvm.FormatVM = format;
            }
        }

        preset.InitializeColumns(newMatchingColumns);
        ColumnVMs = preset.ColumnsViewModelCollection;
    }

    /// <summary>
    /// Same property, header and format matching as InitializeDefaultColumnsFromPreset. Stored
    /// columns without an existing view model in the preset's collection are skipped rather than
    /// created.
    /// </summary>
    public void LoadColumnsFromPreset(ImporterSettingsViewModel preset)
    {
        foreach (var column in preset.Columns)
        {
            var propInfo = PropInfoVMs.FirstOrDefault(propInfoVm =>
                propInfoVm.PropInfo.ReflectedType?.FullName == column.TypeName &&
                propInfoVm.Name == column.PropertyName &&
                (propInfoVm.Converter is not DefaultTypeConverter ||
                 propInfoVm.Converter?.GetType().FullName == column.FormatConverterName));
            if (propInfo == null)
            {
                continue;
            }

            var icvm = preset.ColumnsViewModelCollection.FirstOrDefault(item => new PropertyInfoViewModelComparer().Equals(item.VoPropertyInfo, propInfo));
            if (icvm == null)
            {
                continue;
            }

            var sourceNameNoSpace = column.SourceColumnName.Replace(" ", "");
            var csvHeader = CsvHeaders.FirstOrDefault(x => x.Name.Replace(" ", "").Equals(sourceNameNoSpace, StringComparison.OrdinalIgnoreCase));
            if (csvHeader != null)
            {
                icvm.SourceCSVHeader = csvHeader;
            }

            if (!string.IsNullOrEmpty(column.FormatName))
            {
                var format = icvm.FormatOptions.FirstOrDefault(x =>
                    x.Name == column.FormatName &&
                    (x.CustomFormatString == column.FormatString ||
                     x.Converter?.GetType().FullName == column.FormatConverterName));
                if (format == null)
                {
                    if (column.FormatName == "Custom")
                    {
                        format = new FormatVM
                        {
                            Name = column.FormatName,
                            CustomFormatString = column.FormatString ?? ""
                        };
                        icvm.FormatOptions.Insert(Math.Max(0, icvm.FormatOptions.Count - 1), format);
                    }
                    else
                    {
                        format = icvm.FormatOptions[0];
                    }
                }

                icvm.FormatVM = format;
            }
        }

        ColumnVMs = preset.ColumnsViewModelCollection;
    }

    /// <summary>
    /// Parses the chosen file before copying it into the import options folder, so an unreadable
    /// template is never copied. File.Copy does not overwrite, so a same-named file already there
    /// ends in the error message. After reloading, a preset with the same name is selected;
    /// otherwise the parsed preset is added and selected.
    /// </summary>
    [RelayCommand]
    private void ImportPreset()
    {
        var openFileDialog = new Microsoft.Win32.OpenFileDialog
        {
            Title = "File Location",
            Filter = "Mapping Template|*.json",
            InitialDirectory = AppPath.GetImportOptionsFolder()
        };

        var showDialog = openFileDialog.ShowDialog();
        if (!showDialog.HasValue || !showDialog.Value)
        {
            return;
        }

        if (!File.Exists(openFileDialog.FileName))
        {
            return;
        }

        ImporterSettings? preset = null;
        try
        {
            var json = File.ReadAllText(openFileDialog.FileName);
            preset = JsonSerializer.Deserialize<ImporterSettings>(json);
            if (preset == null)
            {
                MessageBox.Show("Unable to import mapping template", "Unable to import", MessageBoxButton.OK,
                    MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                return;
            }
            File.Copy(openFileDialog.FileName,
                Path.Combine(AppPath.GetImportOptionsFolder(), openFileDialog.SafeFileName));
            PresetFilePath = openFileDialog.FileName;
        }
        catch (Exception exception)
        {
            MessageBox.Show(exception.Message, "Unable to import mapping template", MessageBoxButton.OK,
                MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
            return;
        }

        LoadPresetListFromFolder();
        var existingPreset = PresetList.FirstOrDefault(x => x.Name == preset.Name);
        if (existingPreset == null)
        {
            var newPreset = new ImporterSettingsViewModel(preset);
            PresetList.Add(newPreset);
            SelectedPreset = newPreset;
        }
        else
        {
            SelectedPreset = existingPreset;
        }
    }

    #endregion

    #region Columns

    /// <summary>
    /// The notification for CsvRecords lets the preview re-evaluate now that no columns are mapped.
    /// </summary>
    [RelayCommand]
    private void ClearColumns()
    {
        ColumnVMs.Clear();
        OnPropertyChanged(nameof(CsvRecords));
    }

    /// <summary>
    /// Starts a fresh mapping with one unmapped column per header found in the current file.
    /// </summary>
    [RelayCommand]
    private void ResetMappingColumns()
    {
        ResetCsvHeaders();
        ColumnVMs.Clear();
        foreach (var csvHeader in CsvHeaders)
        {
            ColumnVMs.Add(new ImportColumnViewModel
            {
                SourceCSVHeader = csvHeader
            });
        }
    }

    [RelayCommand]
    private void AddRow()
    {
        ColumnVMs.Add(new ImportColumnViewModel());
    }

    /// <summary>
    /// The preview is refreshed only when the removed column was mapped, because an unmapped column
    /// does not affect it.
    /// </summary>
    [RelayCommand]
    private void RemoveRow(ImportColumnViewModel icvm)
    {
        var isMapped = icvm.VoPropertyInfo != null;
        ColumnVMs.Remove(icvm);
        if (isMapped)
        {
            OnPropertyChanged(nameof(CsvRecords));
        }
    }

    /// <summary>
    /// Negative indexes are ignored. The preview is refreshed only when the removed column was
    /// mapped.
    /// </summary>
    [RelayCommand]
    private void RemoveRowAt(int index)
    {
        if (index < 0)
        {
            return;
        }

        var icvm = ColumnVMs[index];
        if (icvm == null)
        {
            return;
        }

        var isMapped = icvm.VoPropertyInfo != null;
        ColumnVMs.RemoveAt(index);
        if (isMapped)
        {
            OnPropertyChanged(nameof(CsvRecords));
        }
    }

    #endregion

    #region CSV Headers and Preview

    /// <summary>
    /// Parses the start of the file kept in memory. The skip rule keeps only the header row and
    /// data rows. With a header, the first Read gives the names, and the first data row's field
    /// count sets each header's RecordIndex. Without one, the first Read consumes the first data
    /// row, and headers "Column 1".."Column n" come from the next row. Parse errors go to the
    /// console and leave the headers built so far.
    /// </summary>
    [RelayCommand]
    private void ResetCsvHeaders()
    {
        CsvHeaders.Clear();
        if (!FilePathIsUsable())
        {
            return;
        }

        var rawLines = GetAllLines();
        var lineStream = new MemoryStream(Encoding.UTF8.GetBytes(rawLines));
        using var sReader = new StreamReader(lineStream);
        var config = CreateConfig();
        config.ShouldSkipRecord = args =>
        {
            var row = args.Row.Parser.Row;
            var isHeader = HasHeader && row == HeaderStartRow;
            var isData = row >= DataStartRow;
            return !(isHeader || isData);
        };
        using var csvReader = new CsvReader(sReader, config);
        try
        {
            csvReader.Read();
            if (HasHeader)
            {
                var record = csvReader.Parser.Record;
                if (record == null)
                {
                    return;
                }

                for (var i = 0; i < record.Length; i++)
                {
                    CsvHeaders.Add(new CsvHeader {Name = record[i], RecordIndex = i});
                }
            }

            csvReader.Read();
            var columnIndex = 0;
            var record2 = csvReader.Parser.Record;
            if (record2 == null)
            {
                return;
            }

            // Math.Max gives at least one column. Example: a data row with three fields and no
            // header gives Column 1–3 with RecordIndex 0–2, and an empty record still gives Column
            // 1.
            for (var i = 0; i < Math.Max(record2.Length, 1); i++)
            {
                if (HasHeader)
                {
                    CsvHeaders[columnIndex].RecordIndex = i;
                }
                else
                {
                    CsvHeaders.Add(new CsvHeader {Name = "Column " + (i + 1), RecordIndex = columnIndex});
                }

                columnIndex++;
            }
        }
        catch (Exception exception)
        {
            Console.WriteLine(exception);
        }

        OnPropertyChanged(nameof(CsvRecords));
    }

    /// <summary>
    /// Rows before DataStartRow are skipped, so header rows do not appear as data. Each record
    /// becomes an ExpandoObject keyed by field position. Example: the line "7,8" becomes
    /// {"0":"7","1":"8"}. At most RawSourceLineCount records are kept, and reading stops early at
    /// the end of the parsed text.
    /// </summary>
    [RelayCommand]
    private void ResetCsvRecords()
    {
        CsvRecords.Clear();
        if (!FilePathIsUsable())
        {
            return;
        }

        var rawLines = GetAllLines();
        var lineStream = new MemoryStream(Encoding.UTF8.GetBytes(rawLines));
        using var sReader = new StreamReader(lineStream);
        var config = CreateConfig();
        config.ShouldSkipRecord = args =>
        {
            var row = args.Row.Parser.Row;
            return row < DataStartRow;
        };
        using var csvReader = new CsvReader(sReader, config);
        try
        {
            csvReader.Read();
            var records = new List<ExpandoObject>();

            for (var i = 0; i < RawSourceLineCount; i++)
            {
                var expandoObject = new ExpandoObject();

                if (csvReader.Parser.Record == null)
                {
                    break;
                }

                var columns = csvReader.Parser.Record.ToArray();
                for (var j = 0; j < columns.Length; j++)
                {
                    var value = columns[j];
                    expandoObject.TryAdd(j.ToString(), value);
                }

                records.Add(expandoObject);

                if (!csvReader.Read())
                {
                    break;
                }
            }

            if (!records.Any())
            {
                return;
            }

            CsvRecords.AddRange(records);
        }
        catch (Exception exception)
        {
            Console.WriteLine(exception);
        }

        OnPropertyChanged(nameof(CsvRecords));
    }

    #endregion

    #region Raw Lines

    /// <summary>
    /// A new path must never reuse the previous file's raw lines, so the stamp is cleared before
    /// the preview reset.
    /// </summary>
    partial void OnFilePathChanged(string value)
    {
        _lastKnownFileWriteTime = DateTime.MinValue;
        ResetPreviewCommand.Execute(null);
    }

    partial void OnRawSourceLineCountChanged(int value)
    {
        _lastKnownFileWriteTime = DateTime.MinValue;
        ResetPreviewCommand.Execute(null);
    }

    /// <summary>
    /// Lists raw file lines with no header handling and no skipping, numbered from 1, and marks the
    /// header and data start rows. When the path is unusable, the read counter is still bumped so
    /// that any read already in progress stops adding lines. Any failure is reported as the file
    /// being in use.
    /// </summary>
    [RelayCommand]
    private async Task GetSourceLines()
    {
        if (!FilePathIsUsable())
        {
            _sourceLinesReadCount++;
            RawSourceLines.Clear();
            return;
        }

        var fp = FilePath ?? "";
        try
        {
            var fileInfo = new FileInfo(fp);
            var lastFileWriteTime = fileInfo.LastWriteTimeUtc;
            // The file is only re-read when its last write time changes. OnFilePathChanged and the
            // row settings reset the stamp to MinValue, so the preview is then always reloaded.
            if (_lastKnownFileWriteTime == lastFileWriteTime)
            {
                return;
            }

            _lastKnownFileWriteTime = lastFileWriteTime;
            var readCount = ++_sourceLinesReadCount;
            RawSourceLines.Clear();
            // Opens the file on disk directly, unlike the header and record parsers, which work on
            // the in-memory copy from GetAllLines.
            using var sReader = new StreamReader(fp);
            var config = CreateConfig();
            config.ShouldSkipRecord = null;
            config.HasHeaderRecord = false;
            using var csvReader = new CsvReader(sReader, config);
            for (var i = 1; i < RawSourceLineCount + 1; i++)
            {
                if (await csvReader.ReadAsync())
                {
                    // A row setting changed during the await started a newer read, which owns
                    // the preview now.
                    if (readCount != _sourceLinesReadCount)
                    {
                        return;
                    }

                    RawSourceLines.Add(new SourceLineViewModel
                    {
                        LineNumber = i,
                        LineData = csvReader.Parser.RawRecord.Trim(),
                        IsHeader = HasHeader && HeaderStartRow == i,
                        IsDataStart = DataStartRow == i
                    });
                }
            }
        }
        catch (Exception)
        {
            MessageBox.Show(fp + " is in use by another application. Close it and try again");
        }
    }

    #region Test

    /// <summary>
    /// Generated test columns grouped by the class type of their map. GenerateAndGroupTestColumns
    /// fills this and TestAll reads it.
    /// </summary>
    private Dictionary<Type, List<ImportColumnViewModel>> importColumnDefinitionDictionary = new();
    /// <summary>
    /// Number of data rows parsed by ValidateClassMaps before an import.
    /// </summary>
    private int _validationRowCount = 1;
    /// <summary>
    /// Row cap for GetAllLines when it is not asked for the full file.
    /// </summary>
    private int _fileLineRowCount = 10000;
    /// <summary>
    /// Test values sit one below, on and one beyond the filter bounds, so only the two bound values
    /// fall inside the inclusive range.
    /// </summary>
    private const double testDoubleLessThanMin = 0;
    private const double testDoubleGreaterThanMax = 101;
    private const double testDoubleMin = 10;
    private const double testDoubleMax = 100;

    /// <summary>
    /// Puts every running test counter back to its start, regenerates the grouped test columns,
    /// then imports one generated file per column.
    /// </summary>
    [RelayCommand]
    private void Test()
    {
        lineDateTime = testDateTimeMin;
        testFileIndex = 0;
        dummyValue = 0;
        _latposition = 0;
        _lonposition = 0;
        importColumnDefinitionDictionary.Clear();
        GenerateAndGroupTestColumns();
        TestAll();
    }

    #endregion

    #region Import

    /// <summary>
    /// Switching GPS import off also clears both coordinate modes, so neither survives without GPS
    /// data.
    /// </summary>
    partial void OnImportGpsReadingsChanged(bool value)
    {
        if (!value)
        {
            UseLatLong = false;
            UseUtm = false;
        }
    }

    /// <summary>
    /// Unlike the preview parsers, this configuration silences the bad-data, missing-field and
    /// reading-exception callbacks. Rows made only of delimiters or blanks are skipped, along with
    /// rows that are neither the header nor data.
    /// </summary>
    [RelayCommand]
    private void Import()
    {
        var csvHelperConfig = CreateConfig();
        csvHelperConfig.BadDataFound = null;
        csvHelperConfig.ReadingExceptionOccurred = null;
        csvHelperConfig.MissingFieldFound = null;
        csvHelperConfig.ShouldSkipRecord = args =>
        {
            // Example: with a comma delimiter, a row of empty fields is dropped here before row
            // numbers are checked.
            if (args.Row.Parser.Record.All(x => x == SelectedDelimiter) ||
                args.Row.Parser.Record.All(string.IsNullOrWhiteSpace))
            {
                return true;
            }

            var row = args.Row.Parser.Row;
            var isHeader = HasHeader && row == HeaderStartRow;
            var isData = row >= DataStartRow;
            return !(isHeader || isData);
        };

        // An empty UtmZone is sent as -1. The preset supplies the field and signal limits, and the
        // current view model values supply everything else.
        var args = new AsyncImportArgs
        {
            StartTime = DateTime.MinValue,
            EndTime = default,
            FileName = FilePath,
            MinField = SelectedPreset.MinField,
            MaxField = SelectedPreset.MaxField,
            MinSignalStrength = SelectedPreset.MinSignal,
            TimeOffset = DateTimeOffset,
            LaybackDistance = LaybackDistance,
            LaybackOffset = LaybackOffset,
            TimeZoneInfo = TimeZone,
            ExpectHeader = HasHeader,
            MagStructure = _mag.Structure,
            StartDate = StartDate.HasValue ? DateOnly.FromDateTime(StartDate.Value) : null,
            CsvHelperConfig = csvHelperConfig,
            HeaderStartRow = HeaderStartRow,
            DataStartRow = DataStartRow,
            UtmZone = GetUtmZone() ?? -1,
            ExcludeIfNotLocked = ExcludeIfNotLocked,
            ExcludeGradientConditionFlag = ExcludeGradientConditionFlag,
            ExcludePoorReadingFlag = ExcludePoorReadingFlag,
            ExcludeWeakSignalFlag = ExcludeWeakSignalFlag,
            ExcludeMistunedFlag = ExcludeMistunedFlag,
        };
        // Each class map built from the columns is merged with the arguments. The first failure of
        // any kind shows its message and cancels the import before any validation runs.
        var classMapsViewModel = CreateClassMapsFromColumns();
        foreach (var classMapViewModel in classMapsViewModel)
        {
            try
            {
                classMapViewModel.MergeWithImportArgs(args);
            }
            catch (ImportArgsException e)
            {
                MessageBox.Show(e.Message);
                return;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return;
            }
        }

        // The checks run in order: date and time coverage, a sample parse of the file, then filter
        // settings. The first that fails ends the import.
        if (!ValidateDateTime(classMapsViewModel))
        {
            return;
        }

        if (!ValidateClassMaps(classMapsViewModel, csvHelperConfig, args))
        {
            return;
        }

        if (!ValidateFilters())
        {
            return;
        }

        _progressDialog = new ProgressReporterDialog
        {
            Title = "Importing " + FilePath
        };

        args.ClassMaps = classMapsViewModel.Select(x => x.ClassMap).ToList();
        args.Progress = _progressDialog.Progress;
        args.CancellationToken = _progressDialog.CancellationTokenSource.Token;
        var cancellationToken = _progressDialog.CancellationTokenSource.Token;
        // The import runs on the thread pool while ShowDialog blocks this thread modally. The
        // lines after it therefore run only once the dialog closes.
        Task.Run(() =>
        {
            ImportMagReadingCsvHelper.Execute(args);
        });
        _progressDialog.ShowDialog();

        // A cancelled import skips the reset and leaves the window open, so the settings stay in
        // place for another attempt.
        if (cancellationToken.IsCancellationRequested)
        {
            return;
        }

        ResetAfterImportCompleted();


        RequestClose?.Invoke(this, EventArgs.Empty);
    }

    #region Import Validation

    /// <summary>
    /// Only columns whose filter is applied and has errors are reported. Each column's messages are
    /// listed once per distinct text under its source header name. Any report shows an error box
    /// and stops the import.
    /// </summary>
    private bool ValidateFilters()
    {
        var sb = new StringBuilder();
        foreach (var importColumnViewModel in ColumnVMs)
        {
            var filter = importColumnViewModel.VoPropertyInfo?.Filter;
            if (filter == null)
            {
                continue;
            }

            if (!filter.ApplyFilter)
            {
                continue;
            }

            if (!filter.HasErrors)
            {
                continue;
            }

            sb.AppendLine($"{importColumnViewModel.SourceCSVHeader?.Name} has the following validation errors:");
            var allResults = filter.GetErrors();
            foreach (var result in allResults.DistinctBy(er => er.ErrorMessage))
            {
                sb.AppendLine(result.ErrorMessage);
            }
        }

        if (sb.Length > 0)
        {
            MessageBox.Show(
                sb.ToString(), "Unable to Start Import", MessageBoxButton.OK, MessageBoxImage.Error,
                MessageBoxResult.OK, MessageBoxOptions.ServiceNotification);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns true without checks unless a class map type derives from ReadingVO or
    /// SensorReadingVO. The date counts as mapped through StartDate, a DateTime member of the
    /// ReadingVO map, or a DateOnly? member of the ImportLineVO map. The time counts through the
    /// same DateTime member or a TimeOnly? member. Example: only an import-line date mapped gives
    /// the time message alone.
    /// </summary>
    private bool ValidateDateTime(List<ClassMapViewModel> classMapsViewModel)
    {
        var classMaps = classMapsViewModel.Select(x => x.ClassMap).ToList();
        if (!classMaps.Any(x => x.ClassType.IsSubclassOf(typeof(ReadingVO)) || x.ClassType.IsSubclassOf(typeof(SensorReadingVO))))
        {
            return true;
        }

        var isDateMapped = false;
        var isTimeMapped = false;

        if (StartDate != null)
        {
            isDateMapped = true;
        }

        if (classMaps.Any(static x => x.ClassType == typeof(ReadingVO)))
        {
            if (classMaps.First(x => x.ClassType == typeof(ReadingVO)).MemberMaps
                .Any(x => x.Data.Type == typeof(DateTime)))
            {
                isDateMapped = true;
                isTimeMapped = true;
            }
        }

        if (classMaps.Any(static x => x.ClassType == typeof(ImportLineVO)))
        {
            var importLineClassMap = classMaps.First(static x => x.ClassType == typeof(ImportLineVO));
            if (importLineClassMap.MemberMaps.Any(static x => x.Data.Type == typeof(DateOnly?)))
            {
                isDateMapped = true;
            }

            if (importLineClassMap.MemberMaps.Any(static x => x.Data.Type == typeof(TimeOnly?)))
            {
                isTimeMapped = true;
            }
        }

        var message = string.Empty;
        if (!isDateMapped)
        {
            message += "Date is not mapped. Map a column to the Date field or set the Start Date.\r\n";
        }

        if (!isTimeMapped)
        {
            message += "Time is not mapped. Map a column to the Time field";
        }

        if (!string.IsNullOrEmpty(message))
        {
            MessageBox.Show(message, "Unable to Start Import", MessageBoxButton.OK, MessageBoxImage.Error,
                MessageBoxResult.OK, MessageBoxOptions.ServiceNotification);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Reads the whole file with the import configuration and parses up to _validationRowCount data
    /// rows through every class map. Problems are gathered, and the user decides with Yes/No
    /// whether to import anyway. No class maps at all is a hard stop.
    /// </summary>
    private bool ValidateClassMaps(List<ClassMapViewModel> argsClassMaps, CsvConfiguration argsConfig,
        AsyncImportArgs args)
    {
        if (!argsClassMaps.Any())
        {
            MessageBox.Show("No columns selected for import", "Unable to Import", MessageBoxButton.OK,
                MessageBoxImage.Warning, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
            return false;
        }

        var rawLines = GetAllLines(true);
        var lineStream = new MemoryStream(Encoding.UTF8.GetBytes(rawLines));
        using var sReader = new StreamReader(lineStream);
        using var csvReader = new CsvReader(sReader, argsConfig);
        foreach (var classMapViewModel in argsClassMaps)
        {
            csvReader.Context.RegisterClassMap(classMapViewModel.ClassMap);
        }

        var sb = new StringBuilder();
        for (var i = 0; i < _validationRowCount; i++)
        {
            if (!csvReader.Read())
            {
                break;
            }

            // The header is read in place of a data row, and i is stepped back so it does not
            // count toward _validationRowCount.
            if (csvReader.Configuration.HasHeaderRecord && csvReader.HeaderRecord == null)
            {
                csvReader.ReadHeader();
                i--;
            }
            else
            {
                for (var j = 0; j < argsClassMaps.Count; j++)
                {
                    var classMapViewModel = argsClassMaps[j];
                    var classMap = classMapViewModel.ClassMap;
                    try
                    {
                        classMapViewModel.MergeWithImportArgs(args);
                        classMapViewModel.Validate();
                        csvReader.GetRecord(classMap.ClassType);
                    }
                    catch (ValidationException validationException)
                    {
                        sb.AppendLine(validationException.Message);
                    }
                    catch (TypeConverterException typeConverterException)
                    {
                        // A converter error on a member with index -1 and no default means the
                        // member was never mapped. Any other error names the data row, counted
                        // from 1 among data rows, the column, the text and the first line of the
                        // message.
                        if (!typeConverterException.Text.IsNullOrEmpty() &&
                            typeConverterException.MemberMapData.Index == -1 &&
                            !typeConverterException.MemberMapData.IsDefaultSet)
                        {
                            sb.AppendLine(
                                $"Column {typeConverterException.MemberMapData.Names[0]} has not been mapped and no default value has been set.");
                        }
                        else
                        {
                            var reason = typeConverterException.Message.Split("\r\n")[0];
                            sb.AppendLine(
                                $"Row {i + 1}, Column {typeConverterException.MemberMapData.Names[0]}: \"{typeConverterException.Text}\" - {reason}");
                        }
                    }
                    catch (ReaderException readerException)
                    {
                        // A format error is traced to the member map at the reader's current field
                        // so its accepted formats can be listed. The break stops checking the
                        // remaining class maps for this row.
                        if (readerException.InnerException is FormatException formatException)
                        {
                            var memberMap = classMap.MemberMaps.FirstOrDefault(x => x.Data.Index == readerException.Context.Reader.CurrentIndex);
                            if (memberMap == null)
                            {
                                sb.AppendLine(formatException.Message);
                                break;
                            }

                            sb.AppendLine(
                                $"'{readerException.Context.Parser.Record[readerException.Context.Reader.CurrentIndex]}' does not match any of the following formats:");
                            foreach (var format in memberMap.Data.TypeConverterOptions.Formats)
                            {
                                sb.AppendLine($"  {format}");
                            }

                            sb.AppendLine();
                            sb.AppendLine("Please select another format.");
                        }
                        else
                        {
                            sb.AppendLine($"{readerException.InnerException?.Message}");
                        }

                        break;
                    }
                    catch (Exception exception)
                    {
                        MessageBox.Show(exception.Message ?? "");
                        break;
                    }
                }
            }
        }

        if (sb.Length > 0)
        {
            sb.Insert(0, "The following errors were found in the import preview: " + Environment.NewLine);
            sb.AppendLine();
            sb.AppendLine("Would you like to continue importing?");
            var result = MessageBox.Show(sb.ToString(), "Bad Data Found", MessageBoxButton.YesNo);
            return result == MessageBoxResult.Yes;
        }

        return true;
    }

    #endregion

    /// <summary>
    /// For each visible class map, a fresh DefaultClassMap of the same type is made and filled with
    /// filterable copies of its member maps. A member takes the column whose property is the same
    /// member on the class type or a base type. Sensor maps also require the same SlotId, so each
    /// slot binds its own column. Unmatched members are ignored when optional, and kept only when a
    /// constant is set. Class maps with no indexed member are left out.
    /// </summary>
    private List<ClassMapViewModel> CreateClassMapsFromColumns()
    {
        var classMaps = new List<ClassMapViewModel>();
        foreach (var classMapViewModel in ClassMapViewModelCollection.Where(x => x.IsVisible))
        {
            var classMapType = typeof(DefaultClassMap<>).MakeGenericType(classMapViewModel.ClassMap.ClassType);
            var newClassMap = (ClassMap)ObjectResolver.Current.Resolve(classMapType);
            var classMap = classMapViewModel.ClassMap;
            foreach (var memberMap in classMapViewModel.ClassMap.MemberMaps.Select(x => new FilterableMemberMap(x)))
            {
                memberMap.Index(-1);
                memberMap.Data.IsIndexSet = false;
                ImportColumnViewModel column = null;
                column = ColumnVMs.FirstOrDefault(icvm =>
                {
                    if (icvm.VoPropertyInfo?.PropInfo.ReflectedType == null)
                    {
                        return false;
                    }

                    var propInfoDoesMatchClassType = (classMap.ClassType.IsSubclassOf(icvm.VoPropertyInfo.PropInfo.ReflectedType) || classMap.ClassType == icvm.VoPropertyInfo.PropInfo.ReflectedType) && icvm.VoPropertyInfo?.PropInfo.Equals(memberMap.Data.Member) == true;
                    if (classMapViewModel is SensorClassMapViewModel vm)
                    {
                        propInfoDoesMatchClassType = propInfoDoesMatchClassType && icvm.VoPropertyInfo?.SlotId == vm.SlotId;
                    }

                    return propInfoDoesMatchClassType;
                });

                if (column == null)
                {
                    if (memberMap.Data.IsOptional && memberMap.Data.Index == -1)
                    {
                        memberMap.Ignore();
                    }

                    if (memberMap.Data.IsConstantSet)
                    {
                        newClassMap.MemberMaps.Add(memberMap);
                    }

                    continue;
                }

                memberMap.Ignore(false);
                // A matched column without a source header gets no index and is left out of the
                // new class map.
                var index = column.SourceCSVHeader?.RecordIndex;
                if (index != null)
                {
                    memberMap.Index(index.Value);
                    if (column.FormatVM.Converter != null)
                    {
                        memberMap.TypeConverter(column.FormatVM.Converter);
                    }
                    // The property's converter is applied after the format's, so when both exist
                    // the property's converter wins.
                    if (column.VoPropertyInfo?.Converter != null)
                    {
                        memberMap.TypeConverter(column.VoPropertyInfo?.Converter);
                    }

                    if (!string.IsNullOrEmpty(column.FormatVM.CustomFormatString))
                    {
                        memberMap.TypeConverterOption.Format(column.FormatVM.CustomFormatString);
                    }

                    // The format's own format list is applied after the custom string and replaces
                    // it when present.
                    if (column.FormatVM.TypeConverterOptions.Formats?.Length > 0)
                    {
                        memberMap.TypeConverterOption.Format(column.FormatVM.TypeConverterOptions.Formats);
                    }

                    if (column.FormatVM.DateTimeStyles != null)
                    {
                        memberMap.TypeConverterOption.DateTimeStyles((DateTimeStyles)column.FormatVM.DateTimeStyles);
                    }

                    // Each call adds one accepted text for true or false without clearing the
                    // earlier ones, so all listed values are accepted.
                    foreach (var trueValue in column.FormatVM.BooleanTrueValues)
                    {
                        memberMap.TypeConverterOption.BooleanValues(true, false, trueValue);
                    }

                    foreach (var falseValue in column.FormatVM.BooleanFalseValues)
                    {
                        memberMap.TypeConverterOption.BooleanValues(false, false, falseValue);
                    }

                    var filterVm = column.VoPropertyInfo?.Filter;
                    // Filter functions read the member's value from the built record by reflection
                    // and compare inclusively. A missing or null value fails every comparison and
                    // is rejected. Example: Min 10, Max 100 keeps 10 and 100 and rejects 0 and
                    // 101.
                    if (filterVm?.ApplyFilter == true)
                    {
                        var propType = Nullable.GetUnderlyingType(column.VoPropertyInfo?.PropInfo.PropertyType!) ?? column.VoPropertyInfo?.PropInfo.PropertyType;
                        memberMap.FilterBehavior = filterVm.SelectedFilterBehaviour;
                        if (propType != null)
                        {
                            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
                            if (propType == typeof(double))
                            {
                                memberMap.FilterFunction = (o, info) =>
                                {
                                    // ReSharper disable once HeuristicUnreachableCode
#pragma warning disable CS0184
                                    var doubleValue = o.GetType().GetProperty(info.Name)?.GetValue(o, null) as double?;
                                    return filterVm.Min <= doubleValue && doubleValue <= filterVm.Max;
                                };
                            }
                            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
                            else if (propType == typeof(int))
                            {
                                memberMap.FilterFunction = (o, info) =>
                                {
                                    // ReSharper disable once HeuristicUnreachableCode
#pragma warning disable CS0184
                                    var intValue = o.GetType().GetProperty(info.Name)?.GetValue(o, null) as int?;
                                    return filterVm.Min <= intValue &&
                                           intValue <= filterVm.Max;
                                };
                            }
                            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
                            else if (propType == typeof(bool))
                            {
                                memberMap.FilterFunction = (o, info) =>
                                {
                                    // ReSharper disable once HeuristicUnreachableCode
#pragma warning disable CS0184
                                    var boolValue = o.GetType().GetProperty(info.Name)?.GetValue(o, null) as bool?;
                                    // For an inverted boolean column the value is flipped back
                                    // before it is compared. The record passes when its value
                                    // differs from RejectOn.
                                    if (column.VoPropertyInfo?.Converter?.GetType() == typeof(InvertBoolConverter))
                                    {
                                        boolValue = !boolValue;
                                    }

                                    return filterVm.RejectOn != boolValue;
                                };
                            }
                            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
                            else if (propType == typeof(DateTime))
                            {
                                memberMap.FilterFunction = (o, info) =>
                                {
                                    // ReSharper disable once HeuristicUnreachableCode
#pragma warning disable CS0184
                                    var dateTimeValue = o.GetType().GetProperty(info.Name)?.GetValue(o, null) as DateTime?;
                                    // An empty bound leaves that side open, so an unset minimum
                                    // accepts any earlier value.
                                    var minDateTime = filterVm.MinDateTime ?? DateTime.MinValue;
                                    var maxDateTime = filterVm.MaxDateTime ?? DateTime.MaxValue;
                                    return minDateTime <= dateTimeValue && dateTimeValue <= maxDateTime;
                                };
                            }
                            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
                            else if (propType == typeof(DateOnly))
                            {
                                memberMap.FilterFunction = (o, info) =>
                                {
                                    // ReSharper disable once HeuristicUnreachableCode
#pragma warning disable CS0184
                                    var dateOnlyValue = o.GetType().GetProperty(info.Name)?.GetValue(o, null) as DateOnly?;
                                    var minDateOnly = filterVm.MinDateOnly ?? DateOnly.MinValue;
                                    var maxDateOnly = filterVm.MaxDateOnly ?? DateOnly.MaxValue;
                                    return minDateOnly <= dateOnlyValue && dateOnlyValue <= maxDateOnly;
                                };
                            }
                            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
                            else if (propType == typeof(TimeOnly))
                            {
                                memberMap.FilterFunction = (o, info) =>
                                {
                                    // ReSharper disable once HeuristicUnreachableCode
#pragma warning disable CS0184
                                    var timeOnlyValue = o.GetType().GetProperty(info.Name)?.GetValue(o, null) as TimeOnly?;
                                    var minTimeOnly = filterVm.MinTimeOnly ?? TimeOnly.MinValue;
                                    var maxTimeOnly = filterVm.MaxTimeOnly ?? TimeOnly.MaxValue;
                                    return minTimeOnly <= timeOnlyValue && timeOnlyValue <= maxTimeOnly;
                                };
                            }
                        }
                    }

                    newClassMap.MemberMaps.Add(memberMap);
                }
            }
            if (!newClassMap.MemberMaps.Any(mm => mm.Data.Index > -1))
            {
                continue;
            }

            classMaps.Add(new ClassMapViewModel(newClassMap));
        }

        return classMaps;
    }

    public event EventHandler<EventArgs>? RequestClose;

    public event EventHandler<EventArgs>? RequestCreatePreview;

    /// <summary>
    /// Copies the file character by character into a string that the in-memory parsers read. Rows
    /// are counted by '\r' characters, so the _fileLineRowCount cap applies to lines ending in CR
    /// or CRLF, unless importFullFile is set. With a space delimiter, a space after any whitespace
    /// is dropped: "1   2" becomes "1 2", so padded columns do not create empty fields. Any failure
    /// is reported as the file being in use.
    /// </summary>
    private string GetAllLines(bool importFullFile = false)
    {
        if (!FilePathIsUsable())
        {
            return string.Empty;
        }

        var fp = FilePath ?? "";
        try
        {
            using var sReader = new StreamReader(fp);
            var sb = new StringBuilder();
            var prevChar = '\0';
            var rowCount = 0;
            while (!sReader.EndOfStream && (importFullFile || rowCount < _fileLineRowCount))
            {
                var iChar = (char)sReader.Read();
                if (SelectedDelimiter == " " && iChar == ' ' && char.IsWhiteSpace(prevChar))
                {
                    continue;
                }

                sb.Append(iChar);
                prevChar = iChar;
                if (prevChar == '\r')
                {
                    rowCount++;
                }
            }

            return sb.ToString();
        }
        catch (Exception)
        {
            MessageBox.Show(fp + " is in use by another application. Close it and try again");
            return string.Empty;
        }
    }

    /// <summary>
    /// Builds the shared settings with invariant culture, trimmed fields and the selected
    /// delimiter. Blank lines are not dropped by the parser, so each caller's skip rule decides
    /// about them. With a space delimiter, WhiteSpaceChars is emptied so the delimiter is not also
    /// treated as trimmable whitespace.
    /// </summary>
    private CsvConfiguration CreateConfig()
    {
        var csvHelperConfig = new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            IgnoreBlankLines = false,
            Delimiter = SelectedDelimiter,
            HasHeaderRecord = HasHeader,
            TrimOptions = TrimOptions.Trim,
            BadDataFound = null
        };

        if (SelectedDelimiter == " ")
        {
            csvHelperConfig.WhiteSpaceChars = Array.Empty<char>();
        }

        return csvHelperConfig;
    }

    #endregion

    #endregion

    #region Test Stuff

    /// <summary>
    /// Follows Import without the validation steps and with ReportAfterImport off. Execute runs on
    /// this thread before the progress dialog opens. Mag and GPS reading counts are logged before
    /// and after so each generated file's result can be compared with its expected count.
    /// </summary>
    private void TestImport()
    {
        var magReadingCountBefore = _mag.MagReadings.Count;
        var gpsReadingCountBefore = _gps.GPSReadings.Count;
        Logger.WriteLine($"Last reading time: {_mag.MagReadings.LastReading?.ReadingTime}", LogCategory.Debug);

        var csvHelperConfig = CreateConfig();
        csvHelperConfig.BadDataFound = null;
        csvHelperConfig.ReadingExceptionOccurred = null;
        csvHelperConfig.MissingFieldFound = null;
        csvHelperConfig.ShouldSkipRecord = args =>
        {
            if (args.Row.Parser.Record.All(x => x == SelectedDelimiter) ||
                args.Row.Parser.Record.All(string.IsNullOrWhiteSpace))
            {
                return true;
            }

            var row = args.Row.Parser.Row;
            var isHeader = HasHeader && row == HeaderStartRow;
            var isData = row >= DataStartRow;
            return !(isHeader || isData);
        };

        var importArgs = new AsyncImportArgs
        {
            StartTime = default,
            EndTime = default,
            FileName = FilePath,
            MinField = SelectedPreset.MinField,
            MaxField = SelectedPreset.MaxField,
            MinSignalStrength = SelectedPreset.MinSignal,
            TimeOffset = DateTimeOffset,
            LaybackDistance = LaybackDistance,
            LaybackOffset = LaybackOffset,
            TimeZoneInfo = TimeZone,
            ExpectHeader = HasHeader,
            MagStructure = _mag.Structure,
            StartDate = StartDate.HasValue ? DateOnly.FromDateTime(StartDate.Value) : null,
            CsvHelperConfig = csvHelperConfig,
            HeaderStartRow = HeaderStartRow,
            DataStartRow = DataStartRow,
            UtmZone = GetUtmZone() ?? -1,
            ExcludeIfNotLocked = ExcludeIfNotLocked,
            ExcludeGradientConditionFlag = ExcludeGradientConditionFlag,
            ExcludePoorReadingFlag = ExcludePoorReadingFlag,
            ExcludeWeakSignalFlag = ExcludeWeakSignalFlag,
            ExcludeMistunedFlag = ExcludeMistunedFlag,
            ReportAfterImport = false
        };

        var classMapsViewModel = CreateClassMapsFromColumns();
        foreach (var classMapViewModel in classMapsViewModel)
        {
            try
            {
                classMapViewModel.MergeWithImportArgs(importArgs);
            }
            catch (Exception)
            {
                return;
            }
        }

        _progressDialog = new ProgressReporterDialog
        {
            Title = "Importing " + FilePath
        };

        importArgs.ClassMaps = classMapsViewModel.Select(x => x.ClassMap).ToList();
        importArgs.Progress = _progressDialog.Progress;
        importArgs.CancellationToken = _progressDialog.CancellationTokenSource.Token;
        var cancellationToken = _progressDialog.CancellationTokenSource.Token;
        ImportMagReadingCsvHelper.Execute(importArgs);
        _progressDialog.ShowDialog();

        if (cancellationToken.IsCancellationRequested)
        {
            return;
        }

        ResetAfterImportCompleted();
        Logger.WriteLine($"Mag Readings imported: {_mag.MagReadings.Count - magReadingCountBefore}", LogCategory.Debug);
        Logger.WriteLine($"Gps Readings imported: {_gps.GPSReadings.Count - gpsReadingCountBefore}", LogCategory.Debug);
        Logger.WriteLine(string.Empty, LogCategory.Debug);
    }

    /// <summary>
    /// Six fixed columns read file positions 0–5 in the order GenerateTestFile writes them:
    /// date-time, date, time, value, latitude and longitude. For each generated column, companion
    /// columns are chosen by class type so the record has a date and time and a field. Latitude and
    /// longitude are always appended before TestImport.
    /// </summary>
    private void TestAll()
    {
        var dateTimeImportColumn = new ImportColumnViewModel();
        dateTimeImportColumn.VoPropertyInfo = new PropInfoVM(_readingClassMapViewModel.PropViewModelCollection.First().PropInfo);
        dateTimeImportColumn.FormatVM = dateTimeImportColumn.FormatOptions[0];
        dateTimeImportColumn.VoPropertyInfo.Filter.ApplyFilter = false;
        dateTimeImportColumn.SourceCSVHeader = new CsvHeader
        {
            Name = string.Empty,
            RecordIndex = 0
        };

        var dateImportColumn = new ImportColumnViewModel();
        dateImportColumn.VoPropertyInfo = new PropInfoVM(typeof(ImportLineVO).GetProperty(nameof(ImportLineVO.Date)));
        dateImportColumn.FormatVM = new FormatVM
        {
            CustomFormatString = defaultDateFormat
        };
        dateImportColumn.VoPropertyInfo.Filter.ApplyFilter = false;
        dateImportColumn.SourceCSVHeader = new CsvHeader
        {
            Name = string.Empty,
            RecordIndex = 1
        };

        var timeImportColumn = new ImportColumnViewModel();
        timeImportColumn.VoPropertyInfo = new PropInfoVM(typeof(ImportLineVO).GetProperty(nameof(ImportLineVO.Time)));
        timeImportColumn.FormatVM = new FormatVM
        {
            CustomFormatString = defaultTimeFormat
        };
        timeImportColumn.VoPropertyInfo.Filter.ApplyFilter = false;
        timeImportColumn.SourceCSVHeader = new CsvHeader
        {
            Name = string.Empty,
            RecordIndex = 2
        };

        var magResponseColumn = new ImportColumnViewModel();
        magResponseColumn.VoPropertyInfo = new PropInfoVM(typeof(MagSensorReadingVO).GetProperty(nameof(MagSensorReadingVO.Field)));
        magResponseColumn.FormatVM = magResponseColumn.FormatOptions[0];
        magResponseColumn.VoPropertyInfo.Filter.ApplyFilter = false;
        magResponseColumn.SourceCSVHeader = new CsvHeader
        {
            Name = string.Empty,
            RecordIndex = 3
        };

        var latColumn = new ImportColumnViewModel();
        latColumn.VoPropertyInfo = new PropInfoVM(typeof(GPSReadingVO).GetProperty(nameof(GPSReadingVO.Latitude)));
        latColumn.FormatVM = new DecimalDegreeFormatVM();
        latColumn.VoPropertyInfo.Filter.ApplyFilter = false;
        latColumn.SourceCSVHeader = new CsvHeader
        {
            Name = string.Empty,
            RecordIndex = 4
        };

        var lonColumn = new ImportColumnViewModel();
        lonColumn.VoPropertyInfo = new PropInfoVM(typeof(GPSReadingVO).GetProperty(nameof(GPSReadingVO.Longitude)));
        lonColumn.FormatVM = new DecimalDegreeFormatVM();
        lonColumn.VoPropertyInfo.Filter.ApplyFilter = false;
        lonColumn.SourceCSVHeader = new CsvHeader
        {
            Name = string.Empty,
            RecordIndex = 5
        };

        foreach (var kvp in importColumnDefinitionDictionary)
        {
            var type = kvp.Key;
            var columns = kvp.Value;
            var newColumns = new List<ImportColumnViewModel>();
            foreach (var importColumnViewModel in columns)
            {
                ColumnVMs.Clear();
                newColumns.Clear();
                // GenerateTestFile returns a full path, and Path.Combine returns a rooted second
                // argument unchanged, so FilePath ends up as that path. The assignment also resets
                // the preview.
                GenerateTestFile(importColumnViewModel, out var fileName, out var expectedToPass);
                FilePath = Path.Combine(AppPath.GetDefaultImportFolder(), fileName);
                Logger.WriteLine($"Importing {type} format {importColumnViewModel.FormatVM.Name}", LogCategory.Debug);
                Logger.WriteLine("From: " + FilePath, LogCategory.Debug);
                Logger.WriteLine($"Expecting {expectedToPass} successes", LogCategory.Debug);
                switch (type)
                {
                    case not null when type == typeof(ReadingVO):
                        newColumns.Add(importColumnViewModel);
                        newColumns.Add(magResponseColumn);
                        break;
                    case not null when type == typeof(ImportLineVO):
                        if ((Nullable.GetUnderlyingType(importColumnViewModel.VoPropertyInfo.PropInfo.PropertyType) ?? importColumnViewModel.VoPropertyInfo.PropInfo.PropertyType) == typeof(DateOnly))
                        {
                            newColumns.Add(importColumnViewModel);
                            newColumns.Add(timeImportColumn);
                        }
                        else
                        {
                            newColumns.Add(dateImportColumn);
                            newColumns.Add(importColumnViewModel);
                        }
                        newColumns.Add(magResponseColumn);
                        break;
                    case not null when type == typeof(GPSReadingVO) || type.IsSubclassOf(typeof(GPSReadingVO)):
                        break;
                    case not null when type == typeof(MagSensorReadingVO) || type.IsSubclassOf(typeof(MagSensorReadingVO)):
                        newColumns.Add(importColumnViewModel);
                        newColumns.Add(magResponseColumn);
                        break;
                    default:
                        // Other class types get the date-time column first and the column under
                        // test at position 3. The remaining unfiltered columns of the same type
                        // follow from position 4.
                        newColumns.Insert(0, dateTimeImportColumn);
                        var otherColumns = columns.Where(icvm => icvm.VoPropertyInfo.PropInfo.Name != importColumnViewModel.VoPropertyInfo.Name && !icvm.VoPropertyInfo.Filter.ApplyFilter);
                        importColumnViewModel.SourceCSVHeader = new CsvHeader
                        {
                            Name = string.Empty,
                            RecordIndex = 3
                        };
                        newColumns.Add(importColumnViewModel);
                        var indx = 4;
                        foreach (var otherColumn in otherColumns)
                        {
                            otherColumn.SourceCSVHeader = new CsvHeader
                                {
                                    Name = string.Empty,
                                    RecordIndex = indx
                                };
                            newColumns.Add(otherColumn);
                            indx++;
                        }
                        break;
                }
                newColumns.Add(latColumn);
                newColumns.Add(lonColumn);
                ColumnVMs.AddRange(newColumns);
                TestImport();
            }
        }
    }

    /// <summary>
    /// Builds one test column for each visible class map, property, non-custom format and filter
    /// behaviour, each with its own property view model so filter settings do not leak between
    /// columns. Date-time, date-only and time-only properties read positions 0, 1 and 2. Other
    /// properties take positions counting up from 3 within each class map.
    /// </summary>
    private void GenerateAndGroupTestColumns()
    {
        foreach (var classMapViewModel in ClassMapViewModelCollection.Where(x => x.IsVisible))
        {
            var i = 3;
            foreach (var propInfoVm in classMapViewModel.PropViewModelCollection)
            {
                var formatOptions = new ImportColumnViewModel
                    { VoPropertyInfo = propInfoVm }.FormatOptions;
                foreach (var formatOption in formatOptions.Where(fo => fo.Name != "Custom"))
                {
                    foreach (var filterBehaviourOption in propInfoVm.Filter.FilterBehaviourOptions)
                    {
                        var newPropInfoVm = new PropInfoVM(propInfoVm.PropInfo);
                        var newIcvm = new ImportColumnViewModel
                        {
                            VoPropertyInfo = newPropInfoVm,
                            FormatVM = formatOption,
                            SourceCSVHeader = new CsvHeader
                            {
                                Name = string.Empty,
                                RecordIndex = i,
                            }
                        };
                        var propType = Nullable.GetUnderlyingType(propInfoVm.PropInfo.PropertyType) ??
                                       propInfoVm.PropInfo.PropertyType;
                        if (propType != null)
                        {
                            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
                            if (propType == typeof(DateTime))
                            {
                                newIcvm.SourceCSVHeader.RecordIndex = 0;
                            }
                            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
                            else if (propType == typeof(DateOnly))
                            {
                                newIcvm.SourceCSVHeader.RecordIndex = 1;
                            }
                            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
                            else if (propType == typeof(TimeOnly))
                            {
                                newIcvm.SourceCSVHeader.RecordIndex = 2;
                            }
                            else
                            {
                                newIcvm.SourceCSVHeader.RecordIndex = i;
                                i++;
                            }
                        }

                        // Each test column filters with the shared test bounds for every value
                        // kind. Only the bounds matching the property's type take effect in
                        // CreateClassMapsFromColumns.
                        newPropInfoVm.Filter.SelectedFilterBehaviour = filterBehaviourOption;
                        newPropInfoVm.Filter.ApplyFilter = true;
                        newPropInfoVm.Filter.RejectOn = false;
                        newPropInfoVm.Filter.Min = testDoubleMin;
                        newPropInfoVm.Filter.Max = testDoubleMax;
                        newPropInfoVm.Filter.MinDateTime = testDateTimeMin;
                        newPropInfoVm.Filter.MaxDateTime = testDateTimeMax;
                        newPropInfoVm.Filter.MinDateOnly = DateOnly.FromDateTime(testDateTimeMin);
                        newPropInfoVm.Filter.MaxDateOnly = DateOnly.FromDateTime(testDateTimeMax);
                        newPropInfoVm.Filter.MinTimeOnly = TimeOnly.FromDateTime(testDateTimeMin);
                        newPropInfoVm.Filter.MaxTimeOnly = TimeOnly.FromDateTime(testDateTimeMax);
                        if (!importColumnDefinitionDictionary.ContainsKey(classMapViewModel.ClassMap.ClassType))
                        {
                            importColumnDefinitionDictionary.Add(classMapViewModel.ClassMap.ClassType, []);
                        }

                        importColumnDefinitionDictionary[classMapViewModel.ClassMap.ClassType].Add(newIcvm);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes one row per generated value. The value under test goes into the column matching its
    /// type, and the other date and time fields are filled from lineDateTime. Latitude and
    /// longitude rise by 0.00001 per row so each row has a distinct position. The file name
    /// combines the running index, the property and the filter behaviour.
    /// </summary>
    private void GenerateTestFile(ImportColumnViewModel importColumnViewModel, out string filePath, out int expectedToPass)
    {
        var propInfoVm = importColumnViewModel.VoPropertyInfo;
        var propType = Nullable.GetUnderlyingType(propInfoVm.PropInfo.PropertyType) ?? propInfoVm.PropInfo.PropertyType;
        var dataList = GetDataList(importColumnViewModel, out expectedToPass);
        var fileName = "ImportTest" + testFileIndex + importColumnViewModel.VoPropertyInfo.PropInfo + importColumnViewModel.VoPropertyInfo.Filter.SelectedFilterBehaviour.Name + ".csv";
        testFileIndex++;
        
        var records = new List<object>();
        foreach (var s in dataList)
        {
            dynamic ed = new ExpandoObject();
            // The expando keeps the order of first assignment, so the columns are written as
            // DateTime, Date, Time, Value, Lat, Lon. That is the layout the fixed TestAll columns
            // index into.
            ed.DateTime = lineDateTime.ToString("dd-MM-yyyy HH:mm:ss.fff");
            ed.Date = lineDateTime.ToString("dd-MM-yyyy");
            ed.Time = lineDateTime.ToString("HH:mm:ss.fff");
            ed.Value = dummyValue;
            if (propType != null)
            {
                // ReSharper disable once ConditionIsAlwaysTrueOrFalse
                if (propType == typeof(DateTime))
                {
                    ed.DateTime = s;
                    ed.Date = string.Empty;
                    ed.Time = string.Empty;
                }
                else if (propType == typeof(DateOnly))
                {
                    ed.DateTime = string.Empty;
                    ed.Date = s;
                    lineDateTime = lineDateTime.AddSeconds(1);
                    ed.Time = lineDateTime.ToString("HH:mm:ss.fff");
                }
                else if (propType == typeof(TimeOnly))
                {
                    ed.DateTime = string.Empty;
                    ed.Time = s;
                    lineDateTime = lineDateTime.AddSeconds(1);
                    ed.Date = lineDateTime.ToString("dd-MM-yyyy");
                }
                else
                {
                    ed.Value = s;
                    lineDateTime = lineDateTime.AddSeconds(1);
                }
            }
            else
            {
                ed.Value = s;
                lineDateTime = lineDateTime.AddSeconds(1);
            }

            ed.Lat = _latposition.ToString("F5");
            ed.Lon = _lonposition.ToString("F5");
            records.Add(ed);
            dummyValue++;
            _latposition += 0.00001;
            _lonposition += 0.00001;
        }

        WriteTestFile(records, fileName, out filePath);
        records.Clear();
    }

    /// <summary>
    /// Generates one batch of values per format in the column's format list, or a single batch with
    /// an empty format. The expected passes of all batches are added together.
    /// </summary>
    private List<string> GetDataList(ImportColumnViewModel importColumnViewModel, out int expectedToPass)
    {
        var dataList = new List<string>();
        var totalExpectedToPass = 0;

        var propInfoVm = importColumnViewModel.VoPropertyInfo;
        if (importColumnViewModel.FormatVM.Formats != null)
        {
            foreach (var formatOption in importColumnViewModel.FormatVM.Formats)
            {
                PopulateDataList(propInfoVm, dataList, formatOption, importColumnViewModel.FormatVM.Converter, out expectedToPass);
                totalExpectedToPass += expectedToPass;
            }
        }
        else
        {
            PopulateDataList(propInfoVm, dataList, string.Empty, importColumnViewModel.FormatVM.Converter, out expectedToPass);
            totalExpectedToPass += expectedToPass;
        }
        expectedToPass = totalExpectedToPass;
        return dataList;
    }

     /// <summary>
     /// Date, date-only and time-only values are written in the given format. With a filter they
     /// get three values: ten years and a day before, the current time, and ten years and a day
     /// after; only the middle is expected to pass. Numbers always get 0, 10, 100 and 101, two
     /// inside the bounds. Booleans get thirteen tokens with one expected pass. lineDateTime then
     /// moves on one second.
     /// </summary>
     private void PopulateDataList(PropInfoVM propInfoVm, List<string> list, string formatOption, ITypeConverter? converter,  out int expectedToPass)
     {
         var midDateTime = lineDateTime;
         var minDateTime = midDateTime.AddYears(-10).AddDays(-1);
         var maxDateTime = midDateTime.AddYears(10).AddDays(1);

         var propType = Nullable.GetUnderlyingType(propInfoVm.PropInfo.PropertyType) ?? propInfoVm.PropInfo.PropertyType;
         expectedToPass = 0;
        if (propType != null)
        {
            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
            if (propType == typeof(DateTime))
            {
                if (propInfoVm.Filter.ApplyFilter)
                {
                    list.Add(minDateTime.ToString(formatOption));
                    list.Add(lineDateTime.ToString(formatOption));
                    list.Add(maxDateTime.ToString(formatOption));
                }
                else
                {
                    list.Add(lineDateTime.ToString(formatOption));

                }
                expectedToPass = 1;
            }
            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
            else if (propType == typeof(DateOnly))
            {
                if (propInfoVm.Filter.ApplyFilter)
                {
                    list.Add(DateOnly.FromDateTime(minDateTime).ToString(formatOption));
                    list.Add(DateOnly.FromDateTime(lineDateTime).ToString(formatOption));
                    list.Add(DateOnly.FromDateTime(maxDateTime).ToString(formatOption));
                }
                else
                {
                    list.Add(DateOnly.FromDateTime(lineDateTime).ToString(formatOption));
                }
                expectedToPass = 1;
            }
            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
            else if (propType == typeof(TimeOnly))
            {
                if (propInfoVm.Filter.ApplyFilter)
                {
                    list.Add(TimeOnly.FromDateTime(minDateTime).ToString(formatOption));
                    list.Add(TimeOnly.FromDateTime(lineDateTime).ToString(formatOption));
                    list.Add(TimeOnly.FromDateTime(maxDateTime).ToString(formatOption));
                }
                else
                {
                    list.Add(TimeOnly.FromDateTime(lineDateTime).ToString(formatOption));

                }
                expectedToPass = 1;
            }
            else if (propType == typeof(double) || propType == typeof(int))
            {
                list.Add(testDoubleLessThanMin.ToString(CultureInfo.InvariantCulture));
                list.Add(testDoubleMin.ToString(CultureInfo.InvariantCulture));
                list.Add(testDoubleMax.ToString(CultureInfo.InvariantCulture));
                list.Add(testDoubleGreaterThanMax.ToString(CultureInfo.InvariantCulture));
                expectedToPass = 2;
            }
            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
            else if (propType == typeof(bool))
            {
                list.Add("0");
                list.Add("1");
                list.Add("T");
                list.Add("t");
                list.Add("F");
                list.Add("f");
                list.Add("False");
                list.Add("True");
                list.Add("");
                list.Add("sdads");
                list.Add("*");
                list.Add("null");
                list.Add("Null");
                expectedToPass = 1;
            }
        }

        lineDateTime = lineDateTime.AddSeconds(1);
    }

    /// <summary>
    /// Test files go to an ImportTestData folder under the default import folder, created when
    /// missing. The records are written with invariant culture, and the header row comes from the
    /// expando property names.
    /// </summary>
    private void WriteTestFile(IEnumerable<object> records, string fileName, out string filePath)
    {
        var folderPath = Path.Combine(AppPath.GetDefaultImportFolder(), "ImportTestData");
        Directory.CreateDirectory(folderPath);
        filePath = Path.Combine(folderPath, fileName);
        using var textWriter = new StreamWriter(filePath);
        using var csvWriter = new CsvWriter(textWriter, CultureInfo.InvariantCulture, leaveOpen: false);
        csvWriter.WriteRecords(records);
    }

    #endregion
}
