/*
 * Collects a file and import settings from the user and hands them as one MagDataImportArgs to the
 * import command of the current ReadingImportDefinition. SetImportDefinition must run before any
 * command, since the commands read that definition. Picking a file raises OnRequestOpen so the
 * view shows itself, and a finished import raises OnRequestClose. While an import runs, the
 * progress subscription token is non-null; it blocks file selection and allows cancelling.
 * Progress events update a modal progress dialog and close it on completion or cancellation, and
 * closing that dialog early cancels the import.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Model;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace ELREVEX.Views.Dialogs.MagReadingImport;

public class MagReadingImportViewModel : BaseViewModel
{
    #region Private Fields
    /// <summary>
    /// Snapshot of the system time zones taken when the model is built; SetTimeZone picks UTC from
    /// it as the starting choice.
    /// </summary>
    public List<TimeZoneInfo> TimeZones { get; } = new List<TimeZoneInfo>(TimeZoneInfo.GetSystemTimeZones());
    /// <summary>
    /// One argument object reused for every import from this model; ValidateFields and importFile
    /// overwrite its fields each time.
    /// </summary>
    MagDataImportArgs _magDataImportArgs = new MagDataImportArgs();

    private ILaybackHistory _laybackHistory;
    private IMag _mag;
    private IEventAggregator _eventAggregator;
    private ISurvey _survey;
    private MagStructure _structure;

    // The specifications of the reading that we are reviewing
    private ReadingImportDefinition _readingImportDefinition;

    private DateTime _startTime;
    private DateTime _endTime;

    /// <summary>
    /// Non-null from the moment importFile subscribes to progress until OnProgressDialog_Closed
    /// unsubscribes; IsImportInProgress, selectFile and cancelImport all test it.
    /// </summary>
    private SubscriptionToken _importProgressEventToken;
    private ProgressDialog _magReadingImportProgressDialog;

    /// <summary>
    /// Defaults are strings parsed with double.TryParse under the current culture, so they carry
    /// no group separator.
    /// </summary>
    private string _maxField = "60000";
    private string _minField = "20000";
    private string _minSignal = "0";
    /// <summary>
    /// Read by TimeSpan.TryParse as days.hours:minutes:seconds, so the default is zero and
    /// "1.02:30:00" means one day, two hours and thirty minutes.
    /// </summary>
    private string _timeOffsetString = "0.00:00:00";

    private bool IsImportInProgress => _importProgressEventToken != null;
    #endregion

    #region Public View Interactions
    /// <summary>
    /// Raised by selectFile once a file name is set; the view answers with ShowDialog.
    /// </summary>
    public event EventHandler OnRequestOpen;

    /// <summary>
    /// Raised when selection ends with no file, and again after an import's progress dialog closes;
    /// the view closes itself.
    /// </summary>
    public event EventHandler OnRequestClose;
    #endregion

    #region Public Commands
    public DelegateCommand SelectFileCommand { get; private set; }

    public DelegateCommand ImportCommand { get; private set; }

    public DelegateCommand CancelImportCommand { get; private set; }

    public DelegateCommand ShowLaybackDialogCommand { get; private set; }
    #endregion

    #region Private Fields
    private string _title;
    private string _header;
    private string _subHeader;
    private bool _showSubHeader;
    private string _fileName;
    private TimeZoneInfo _selectedTimeZone;
    private string _displayName;
    private bool _isLaybackAllowed;
    private double _laybackDistance;
    private double _laybackOffset;
    private bool _useFlagFilters;
    private bool _excludeGradientConditionFlag;
    private bool _excludePoorReadingFlag;
    private bool _excludeWeakSignalFlag;
    private bool _excludeMistunedFlag;
    #endregion

    #region Public Properties
    public string Title
    {
        get => _title;
        set => SetValue(ref _title, value);
    }

    public string Header
    {
        get => _header;
        set => SetValue(ref _header, value);
    }

    public string SubHeader
    {
        get => _subHeader;
        set => SetValue(ref _subHeader, value);
    }

    public bool ShowSubHeader
    {
        get => _showSubHeader;
        set => SetValue(ref _showSubHeader, value);
    }

    public string FileName
    {
        get => _fileName;
        set => SetValue(ref _fileName, value);
    }

    public string MaxField
    {
        get => _maxField;
        set => SetValue(ref _maxField, value);
    }

    public string MinField
    {
        get => _minField;
        set => SetValue(ref _minField, value);
    }

    public string MinSignal
    {
        get => _minSignal;
        set => SetValue(ref _minSignal, value);
    }

    public string TimeOffsetString
    {
        get => _timeOffsetString;
        set => SetValue(ref _timeOffsetString, value);
    }

    public TimeZoneInfo SelectedTimeZone
    {
        get => _selectedTimeZone;
        set => SetValue(ref _selectedTimeZone, value);
    }

    public string DisplayName
    {
        get => _displayName;
        set => SetValue(ref _displayName, value);
    }

    public bool IsLaybackAllowed
    {
        get => _isLaybackAllowed;
        set => SetValue(ref _isLaybackAllowed, value);
    }

    public double LaybackDistance
    {
        get => _laybackDistance;
        set => SetValue(ref _laybackDistance, value);
    }

    public double LaybackOffset
    {
        get => _laybackOffset;
        set => SetValue(ref _laybackOffset, value);
    }

    public bool UseFlagFilters
    {
        get => _useFlagFilters;
        set => SetValue(ref _useFlagFilters, value);
    }

    public bool ExcludeGradientConditionFlag
    {
        get => _excludeGradientConditionFlag;
        set => SetValue(ref _excludeGradientConditionFlag, value);
    }

    public bool ExcludePoorReadingFlag
    {
        get => _excludePoorReadingFlag;
        set => SetValue(ref _excludePoorReadingFlag, value);
    }

    public bool ExcludeWeakSignalFlag
    {
        get => _excludeWeakSignalFlag;
        set => SetValue(ref _excludeWeakSignalFlag, value);
    }

    public bool ExcludeMistunedFlag
    {
        get => _excludeMistunedFlag;
        set => SetValue(ref _excludeMistunedFlag, value);
    }
    #endregion

    #region Constructor
    public MagReadingImportViewModel(IEventAggregator eventAggregator, ILaybackHistory laybackHistory, IMag mag, ISurvey survey)
    {
        _laybackHistory = laybackHistory;
        _mag = mag;
        _eventAggregator = eventAggregator;
        _survey = survey;
        // importFile reads the vehicle settings and the structure from this cached reference, not
        // from _mag at import time.
        _structure = _mag.Structure;

        InitializeProperties();
        InitializeCommands();
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// selectFile, importFile and cancelImport all read this definition. The sub header is shown
    /// only when the definition supplies non-empty text.
    /// </summary>
    public void SetImportDefinition(ReadingImportDefinition def)
    {
        _readingImportDefinition = def;

        this.Title = def.Title;
        this.Header = def.Header;
        this.SubHeader = def.SubHeader;
        this.ShowSubHeader = !string.IsNullOrEmpty(SubHeader);
        this.IsLaybackAllowed = def.IsLaybackAllowed;
    }
    #endregion
    #region Private Methods

    /// <summary>
    /// Initializes the property values.
    /// </summary>
    private void InitializeProperties()
    {

        SetLaybackProperties();
        SetTimeZone();
        SetTime();
    }

    /// <summary>
    /// Sets the values of Layback Distance and Layback Offset.
    /// </summary>
    private void SetLaybackProperties()
    {
        // The values go into the backing fields directly because this runs from the constructor,
        // before any view is bound; UpdateLaybackProperties is the variant that uses the setters.
        var laybackRecord = _laybackHistory.LastOrCurrent;

        _laybackDistance = laybackRecord.Distance;
        _laybackOffset = laybackRecord.Offset;
    }

    private void UpdateLaybackProperties()
    {
        var laybackRecord = _laybackHistory.LastOrCurrent;

        // Assigns through the setters, which call SetValue, so a bound view sees values changed in
        // the layback dialog.
        LaybackDistance = laybackRecord.Distance;
        LaybackOffset = laybackRecord.Offset;

    }

    private void SetTimeZone()
    {
        // First throws InvalidOperationException if no listed zone equals UTC. UTC stays selected
        // until the user picks another zone.
        _selectedTimeZone = TimeZones.First(tz => tz.Equals(TimeZoneInfo.Utc));
    }

    private void SetTime()
    {
        // The survey times are copied once, here; every import uses these copies.
        _startTime = _survey.StartTime;
        _endTime = _survey.EndTime;
    }

    private void InitializeCommands()
    {
        SelectFileCommand = new DelegateCommand(selectFile);
        ImportCommand = new DelegateCommand(importFile);
        CancelImportCommand = new DelegateCommand(cancelImport);
        ShowLaybackDialogCommand = new DelegateCommand(showLaybackDialog);
    }

    private void selectFile()
    {
        // don't select file if an import is in progress
        if (_importProgressEventToken != null)
            return;

        // The dialog opens in the last folder used for these imports, and a successful pick stores
        // the new folder back into AppPath.
        var openFileDialog = new Microsoft.Win32.OpenFileDialog();
        openFileDialog.Title = "File Location";
        openFileDialog.Filter = _readingImportDefinition.FileTypeFilter;
        openFileDialog.CheckFileExists = true;
        openFileDialog.InitialDirectory = AppPath.MagReadingImportFolder;

        if (openFileDialog.ShowDialog() == true)
        {
            AppPath.MagReadingImportFolder = Path.GetDirectoryName(openFileDialog.FileName);
            FileName = openFileDialog.FileName;
        }

        // FileName keeps any earlier choice, so cancelling the dialog after a previous pick still
        // opens the view; if no file was ever picked, the view is asked to close.
        if (!string.IsNullOrEmpty(FileName))
        {
            OnRequestOpen?.Invoke(this, EventArgs.Empty);
        }
        else
        {
            OnRequestClose?.Invoke(this, EventArgs.Empty);
        }
    }

    private void importFile()
    {
        // Validation runs first and already copies the file name, limits and time offset into the
        // shared arguments.
        if (!ValidateFields())
            return;

        //Check to see if the file can be opened, if not, show an error and return
        try
        {
            // Opening the file for reading and closing it at once tests only that it can be
            // reached; an IO or access failure is reported, and nothing is subscribed or started.
            using (FileStream fs = File.Open(FileName, FileMode.Open, FileAccess.Read))
            { fs.Close(); }
        }
        catch (IOException)
        {
            User.ShowMessageBox($"Could not open file {FileName}", "Import Error", MessageBoxButton.OK);
            return;
        }
        catch (UnauthorizedAccessException)
        {
            User.ShowMessageBox($"Unauthorized Access Exception. Ensure that you have access to {FileName}", "Import Error", MessageBoxButton.OK);
            return;
        }

        // The subscription is made before the import command runs, so no progress event is missed;
        // ThreadOption.UIThread lets the handler update the dialog.
        _importProgressEventToken = _eventAggregator.GetEvent<FileImportProgressEvent>().Subscribe(UpdateMagReadingImportProgress, ThreadOption.UIThread);

        // set import arguments
        _magDataImportArgs.StartTime = _startTime;
        _magDataImportArgs.EndTime = _endTime;
        _magDataImportArgs.TimeZoneInfo = _selectedTimeZone;
        _magDataImportArgs.LaybackDistance = _laybackDistance;
        _magDataImportArgs.LaybackOffset = _laybackOffset;
        // The header expectation and comma separation both follow whether the vehicle is
        // autonomous.
        _magDataImportArgs.ExpectHeader = _structure.Vehicle.IsAutonomous;
        _magDataImportArgs.IsCommaSeparated = _structure.Vehicle.IsAutonomous;
        _magDataImportArgs.MagStructure = _structure;
        // The exclusion flags count only while flag filters are ticked, as the view enables them.
        _magDataImportArgs.ExcludeGradientConditionFlag = _useFlagFilters && _excludeGradientConditionFlag;
        _magDataImportArgs.ExcludePoorReadingFlag = _useFlagFilters && _excludePoorReadingFlag;
        _magDataImportArgs.ExcludeWeakSignalFlag = _useFlagFilters && _excludeWeakSignalFlag;
        _magDataImportArgs.ExcludeMistunedFlag = _useFlagFilters && _excludeMistunedFlag;

        _magReadingImportProgressDialog = new ProgressDialog
        {
            Title = DisplayName + " Data Importing...",
            Caption = "Importing " + DisplayName + " File: \n   " + _fileName
        };

        // Attached before the dialog is shown, so every close, from progress or from the user,
        // unsubscribes and cancels an unfinished import.
        _magReadingImportProgressDialog.Closed += OnProgressDialog_Closed;
        // The import starts before the modal dialog opens; its progress events then drive and
        // finally close that dialog.
        _readingImportDefinition.ImportCommand.Execute(_magDataImportArgs);
        _magReadingImportProgressDialog.ShowDialog(); // this is a blocking call

        // Reached only after the progress dialog has closed. The view's Closing handler then calls
        // cancelImport, which does nothing because the token has already been cleared.
        OnRequestClose?.Invoke(this, EventArgs.Empty);
    }

    private void cancelImport()
    {
        // Acts only while subscribed to progress, so a close that comes after a finished import
        // triggers no cancel.
        if (_importProgressEventToken != null)
        {
            _readingImportDefinition.CancelImportCommand.Execute(null);
        }
    }

    private void showLaybackDialog()
    {
        // The layback window is shown through a shared command, and the values are read back
        // afterwards whatever the user did there.
        ViewCommands.ShowLaybackDistanceWindowCommand.Execute(null);
        UpdateLaybackProperties();
    }
    #endregion


    /// <summary>
    /// Checks run in a fixed order and stop at the first failure with a message; values that passed
    /// earlier checks are already written into _magDataImportArgs.
    /// </summary>
    private bool ValidateFields()
    {
        if (!string.IsNullOrEmpty(_fileName))
            _magDataImportArgs.FileName = _fileName;
        else
        {
            User.Tell("No file has been selected.", false);
            return false;
        }

        if (double.TryParse(MinField, out double min))
            _magDataImportArgs.MinField = min;
        else
        {
            User.Tell("Minimum value must be a number.", false);
            return false;
        }

        if (double.TryParse(MaxField, out double max))
            _magDataImportArgs.MaxField = max;
        else
        {
            User.Tell("Maximum value must be a number.", false);
            return false;
        }

        if (double.TryParse(MinSignal, out double minSignal))
            _magDataImportArgs.MinSignalStrength = minSignal;
        else
        {
            User.Tell("Minimum signal value must be a number.", false);
            return false;
        }

        // For example "0.01:30:00" gives one hour thirty minutes, and a bare "90" parses as 90
        // days.
        if (TimeSpan.TryParse(TimeOffsetString, out TimeSpan toffs))
            _magDataImportArgs.TimeOffset = toffs;
        else
        {
            User.Tell("Time offset must be in the format \"days.HH:mm:ss\"", false);
            return false;
        }
        return true;
    }

    private void UpdateMagReadingImportProgress(ProgressEventArgs args)
    {
        // Every event updates the percent, but only a cancelled or completed event closes the
        // dialog, which ends the blocking ShowDialog in importFile.
        _magReadingImportProgressDialog.Percent = args.Percent;

        if (args.Cancelled || args.Completed)
        {
            _magReadingImportProgressDialog.Close();
        }
    }

    private void OnProgressDialog_Closed(object sender, EventArgs e)
    {
        // A close below 100 percent while still subscribed means the import did not finish, for
        // example the user closing the dialog at 40. It is cancelled before unsubscribing because
        // cancelImport checks the token.
        if ((sender as ProgressDialog).Percent != 100 && IsImportInProgress)
        {
            cancelImport();
        }

        if (_importProgressEventToken != null)
        {
            // Clearing the token ends the in-progress state, so a new file can be selected.
            _eventAggregator.GetEvent<FileImportProgressEvent>().Unsubscribe(_importProgressEventToken);
            _importProgressEventToken = null;
        }
    }
}
