/*
 * View model for the add or edit marker dialog. It shows a marker's set, label, time, lock and
 * snap flags, comment and location, and writes them back through shared survey commands. The
 * constructor fills the set name list from the model's marker groups, defaults the date and time
 * to UTC now, and builds the commands. A caller then passes a marker with SetMarkerVO or a set
 * with SetMarkerGroupVO; both end in UpdateVmFromMarkerVo, which also fixes the add or edit mode,
 * but only on the first call. Save validates the input, copies the fields back into the same
 * MarkerVO, runs the add or update command, selects the marker and raises OnRequestClose.
 */
using System;
using System.Windows;
using Model = ELREVEX.Model;
using VO = ELREVEX.Infrastructure.VO;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using ELREVEX.Views.Validation;
using Prism.Commands;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using System.ComponentModel.DataAnnotations;
using DMSEntry;

namespace ELREVEX.Views.Dialogs;

/// <summary>
/// Implements IValidationControl through the settable HasErrors flag, which save checks before
/// anything is stored.
/// </summary>
public class ChangeMarkerViewModel : BaseDialogViewModel, IValidationControl
{
    #region Private Fields

    private const string _addTitle = "Add Marker";
    private const string _editTitle = "Edit Marker";

    private Model.IMarker _marker;
    private Model.ISyncMaster _syncMaster;
    private DialogMode _mode;
    /// <summary>
    /// Latches the first mode chosen, so later refreshes from SetMarkerVO or SetMarkerGroupVO keep
    /// that mode and title.
    /// </summary>
    private bool _isModeSet;

    /// <summary>
    /// The marker being edited; SaveMarker writes the user's input into this same instance.
    /// </summary>
    private VO.MarkerVO _markerVO;
    private VO.MarkerGroupVO _markerGroupVO;

    private string _title;
    private string _selectedMarkerGroupName;
    private DateTime _date;
    private string _timeString;
    private bool _isLocked;
    private bool _isSnappedToPath;
    private bool _showSnappedToPathOption;
    private bool _isDeleteMarkerButtonEnabled;

    #endregion

    #region Events

    public override event EventHandler OnRequestClose;

    #endregion

    #region Properties

    public string Title
    {
        get => _title;
        private set
        {
            SetValue(ref _title, value);
        }
    }

    public string SelectedMarkerGroupName
    {
        get => _selectedMarkerGroupName;
        set
        {
            SetValue(ref _selectedMarkerGroupName, value);
        }
    }

    private ObservableCollection<string> _markerGroupNameList = new ObservableCollection<string>();
    public ObservableCollection<string> MarkerGroupNameList
    {
        get => _markerGroupNameList;
        set
        {
            SetValue(ref _markerGroupNameList, value);
        }
    }

    private string _markerLabel = string.Empty;
    public string MarkerLabel
    {
        get => _markerLabel;
        set
        {
            SetValue(ref _markerLabel, value);
        }
    }

    public DateTime Date 
    {
        get => _date;
        set
        {
            SetValue(ref _date, value);
        }
    }

    public string TimeString
    {
        get => _timeString;
        set
        {
            SetValue(ref _timeString, value);

        }
    }

    /// <summary>
    /// Format used both to show a loaded marker's time of day and to fill the default time text.
    /// </summary>
    private readonly string _timeFormat = Infrastructure.Utils.TimeFormat;

    private string _comment = string.Empty;
    public string Comment
    {
        get => _comment;
        set
        {
            SetValue(ref _comment, value);
        }
    }

    /// <summary>
    /// Initial text shown before a marker is loaded; UpdateVmFromMarkerVo replaces it with the
    /// formatted location or a no-location message.
    /// </summary>
    private string _geoLocationString = "23.23666°N/79.23666°W";
    public string GeoLocationString
    {
        get => _geoLocationString;
        set
        {
            SetValue(ref _geoLocationString, value);
        }
    }

    public bool IsDeleteMarkerButtonEnabled
    {
        get => _isDeleteMarkerButtonEnabled;
        set
        {
            SetValue(ref _isDeleteMarkerButtonEnabled, value);
        }
    }

    public bool IsLocked
    {
        get => _isLocked;
        set
        {
            SetValue(ref _isLocked, value);
        }
    }
    /// <summary>
    /// Editable latitude and longitude, copied from the marker's location on load and back into it
    /// on save. They are validated only when the marker has a location.
    /// </summary>
    public Location.LocationVm LocationVm { get; set; } = new Location.LocationVm();

    public bool ShowSnappedToPathOption
    {
        get => _showSnappedToPathOption;
        set
        {
            SetValue(ref _showSnappedToPathOption, value);
        }
    }

    public bool IsSnappedToPath
    {
        get => _isSnappedToPath;
        set
        {
            SetValue(ref _isSnappedToPath, value);
        }
    }

    public DelegateCommand NewMarkerSetCommand { get; private set; }
    public DelegateCommand CopyLocationCommand { get; private set; }
    public DelegateCommand DeleteCommand { get; private set; }
    public DelegateCommand PrintCommand { get; private set; }
    public DelegateCommand SaveCommand { get; private set; }

    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="ChangeMarkerViewModel"/> class.
    /// </summary>
    public ChangeMarkerViewModel(Model.IMarker marker, Model.ISyncMaster syncMaster, Model.IGPS gps)
    {
        _marker = marker;
        _syncMaster = syncMaster;
        // Needs at least one marker group, because the first name becomes the default selection.
        InitializeMarkerGroupNameList();
        InitializeDateTimeStrings();
        InitializeCommands();
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Replaces the marker and reloads every bound property from it; the marker's GroupID must
    /// match an existing group.
    /// </summary>
    public void SetMarkerVO(MarkerVO markerVO)
    {
        _markerVO = markerVO;
        UpdateVmFromMarkerVo();
    }

    /// <summary>
    /// Attaches a set to the current marker, or to a new MarkerVO when none is set, and reloads the
    /// bound properties.
    /// </summary>
    public void SetMarkerGroupVO(MarkerGroupVO markerGroupVO)
    {
        _markerGroupVO = markerGroupVO;
        UpdateMarkerGroupVOProperties();
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Updates View model from marker vomodel properties
    /// </summary>
    private void UpdateVmFromMarkerVo()
    {
        // First throws if no marker group has the marker's GroupID. The name found is stored on
        // the VO and preselected in the list.
        _markerVO.GroupName = _marker.MarkerGroups.First(x => x.ID == _markerVO.GroupID).Name;

        SelectedMarkerGroupName = _markerVO.GroupName;

        // An Id of -1 marks a marker that is not yet stored, which selects add mode; SetMode
        // ignores this after its first call.
        if (_markerVO.Id == -1)
        {
            SetMode(DialogMode.Add);
        }
        else
        {
            SetMode(DialogMode.Edit);
        }

        // An empty label is replaced with the default text Marker, both in the VO and in the bound
        // label.
        if (string.IsNullOrEmpty(_markerVO.Label))
        {
            _markerVO.Label = "Marker".Trim();
        }
        MarkerLabel = _markerVO.Label;

        // The time is split in two. Date keeps only the day at midnight and TimeString holds the
        // time of day in _timeFormat; SaveMarker recombines them.
        Date = _markerVO.Time.Date;
        TimeString = _markerVO.Time.ToString(_timeFormat);

        IsLocked = _markerVO.IsLocked;

        IsSnappedToPath = _markerVO.SnapToPath;

        // An empty marker text leaves the current Comment unchanged rather than clearing it.
        if (!string.IsNullOrEmpty(_markerVO.MarkerText))
        {
            Comment = _markerVO.MarkerText;
        }

        if (_markerVO.Location != null)
        {
            // The user's location format is matched by short name, and with no match the format
            // passed on is null. The shown text has the formatted position on one line and the UTM
            // string on the next.
            string locFormat = Infrastructure.Properties.UserSettings.Default.LocationFormat;
            DMSEntry.AngleFormat? format = DMSEntry.AngleFormat.Formats.FirstOrDefault(f => f.ShortName == locFormat);
            string l1 = ELREVEX.Views.Utilities.ClipboardHelper.ToFormattedString(_markerVO.Location, format);
            GeoLocationString = $"{l1}\n{_markerVO.Location.UtmString}";

            LocationVm.Latitude = _markerVO.Location.Latitude;
            LocationVm.Longitude = _markerVO.Location.Longitude;
            LocationVm.Label = "Location";
        }
        else
        {
            GeoLocationString = "No location found";
        }
    }

    private void UpdateMarkerGroupVOProperties()
    {
        if (_markerVO == null)
        {
            _markerVO = new MarkerVO();
        }
        // Only the group ID is set here. UpdateVmFromMarkerVo then looks up the name, so the set
        // must already be in the model's list.
        _markerVO.GroupID = _markerGroupVO.ID;
        UpdateVmFromMarkerVo();
    }

    private void InitializeMarkerGroupNameList()
    {
        SetMarkerGroupNameList();
        // Writes the backing field directly, so no change notification is raised for this initial
        // selection; an empty group list makes index 0 throw.
        _selectedMarkerGroupName = MarkerGroupNameList[0];
    }

    /// <summary>
    /// Initializes the Date field to the contemporary date and the Time field
    /// to the contemporary UTC time
    /// </summary>
    private void InitializeDateTimeStrings()
    {
        Date = DateTime.UtcNow.Date;
        TimeString = DateTime.UtcNow.ToString(_timeFormat);
    }
    private void InitializeCommands()
    {
        NewMarkerSetCommand = new DelegateCommand(newMarkerSet);
        CopyLocationCommand = new DelegateCommand(copyLocation);
        DeleteCommand = new DelegateCommand(delete);
        PrintCommand = new DelegateCommand(print);
        SaveCommand = new DelegateCommand(save);
    }

    private void newMarkerSet()
    {
        // Opens the marker set dialog with an empty set, then refreshes the names and selects the
        // last one in the list.
        Infrastructure.Commands.ViewCommands.ShowChangeMarkerGroupDialogCommand.Execute(new VO.MarkerGroupVO());

        SetMarkerGroupNameList();

        SelectedMarkerGroupName = MarkerGroupNameList[MarkerGroupNameList.Count - 1];
    }

    private void copyLocation()
    {
        ELREVEX.Views.Utilities.ClipboardHelper.CopyLocationToClipboard(this.LocationVm.ToGeoPoint());
    }

    private void delete()
    {
        // Only a stored marker in edit mode is deleted; in add mode nothing exists yet, so the
        // dialog just closes.
        if (_mode == DialogMode.Edit)
        {
            SurveyCommands.DeleteMarkerCommand.Execute(_markerVO);
        }

        // OnRequestClose is invoked directly, so a handler must be subscribed before delete or
        // save runs.
        OnRequestClose(this, new EventArgs());
    }

    private void print()
    {
        // Sends the marker as currently held in _markerVO, without the dialog field edits that
        // only SaveMarker copies in.
        PrintCommands.AddRealtimePrinterMarkerCommand.Execute(_markerVO);
    }

    private void save()
    {
        // Location fields are validated only when the marker has a location, because only then are
        // they copied back on save.
        if (_markerVO.Location != null)
        {
            LocationVm.Validate();

            if (LocationVm.HasErrors)
            {

                Infrastructure.User.ShowMessageBox("Please correct the location errors before continuing.", "Validation Error");
                return;
            }
        }

        // Any flagged input error blocks the save and keeps the dialog open.
        if (HasErrors)
        {
            Infrastructure.User.ShowMessageBox("Please correct input errors before continuing.", "Validation Error");

            return;
        }

        SaveMarker();
    }

    private void SetMode(DialogMode selectedMode)
    {
        // Only the first call takes effect; the chosen mode also sets the title and whether Delete
        // is enabled.
        if (_isModeSet)
        {
            return;
        }

        _mode = selectedMode;
        _isModeSet = true;

        if (_mode == DialogMode.Add)
        {
            Title = _addTitle;
            IsDeleteMarkerButtonEnabled = false;
        }
        else
        {
            Title = _editTitle;
            IsDeleteMarkerButtonEnabled = true;
        }
    }

    private void SetMarkerGroupNameList()
    {
        // Rebuilds the names in the model's order; newMarkerSet selects the last name after this
        // refresh.
        MarkerGroupNameList.Clear();
        _marker.MarkerGroups.ForEach(x => MarkerGroupNameList.Add(x.Name));
    }

    /// <summary>
    /// Saves the marker to the system, and checks for potential exceptions with the specified user input.
    /// </summary>
    private void SaveMarker()
    {
        // Snapshot taken before any field changes, so an edit can be sent to UpdateMarkerCommand
        // as a before and after pair.
        VO.MarkerVO _beforeCloneVO = VO.MarkerVO.Clone(_markerVO);

        if (string.IsNullOrEmpty(SelectedMarkerGroupName))
        {
            MessageBox.Show("Please ensure a Marker Set has been selected.", "Invalid Marker Set Selection");
            return;
        }

        // The set is matched by name; if none matches, the marker keeps its previous group ID,
        // name and color.
        MarkerGroupVO selectedMarkerGroup = _marker.MarkerGroups.FirstOrDefault(x => x.Name == SelectedMarkerGroupName);

        if (selectedMarkerGroup != null)
        {
            _markerVO.GroupName = selectedMarkerGroup.Name;
            _markerVO.GroupID = selectedMarkerGroup.ID;
            _markerVO.GroupColor = selectedMarkerGroup.Color;
        }

        if (string.IsNullOrEmpty(MarkerLabel))
        {
            MessageBox.Show("Please enter a Label for this Marker.", "Invalid Marker Label");
            return;
        }

        _markerVO.Label = MarkerLabel;
        // Time starts at midnight of the chosen day. The parsed time of day is added only when
        // snapping to path, so an unsnapped marker keeps the midnight time.
        _markerVO.Time = Date;
        _markerVO.SnapToPath = IsSnappedToPath;

        if (_markerVO.SnapToPath)
        {
            TimeSpan tsTime;

            // TimeSpan.TryParse reads the time text, so 13:05:30.250 adds 13 h 5 min 30.25 s to
            // the day before the survey range check.
            if (!TimeSpan.TryParse(TimeString, out tsTime))
            {
                MessageBox.Show("Please ensure that the entered time matches the format hh:mm:ss.fff.", "Invalid Time");
                return;
            }

            _markerVO.Time = _markerVO.Time.Add(tsTime);

            // A snapped marker must fall between the first and last Mag reading times; outside
            // that range the save stops with a warning.
            if (_markerVO.Time < _syncMaster.Mag.MagReadings.FirstReading.ReadingTime)
            {
                MessageBox.Show("Marker time is before start of survey.", "Set Marker Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (_markerVO.Time > _syncMaster.Mag.LastReading.ReadingTime)
            {
                MessageBox.Show("Marker time is after end of survey.", "Set Marker Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
        }

        _markerVO.MarkerText = Comment;

        // Only an existing location is updated, from the edited latitude and longitude.
        if (_markerVO.Location != null)
        {
            _markerVO.Location.Latitude = LocationVm.Latitude;
            _markerVO.Location.Longitude = LocationVm.Longitude;
        }

        // Edit sends the snapshot together with the changed marker in ReversibleEditCommandArgs;
        // add sends the marker alone.
        if (_mode == DialogMode.Edit)
        {
            SurveyCommands.UpdateMarkerCommand.Execute(new ReversibleEditCommandArgs<VO.MarkerVO>(_beforeCloneVO, _markerVO));
        }
        else
        {
            SurveyCommands.AddMarkerCommand.Execute(_markerVO);
        }

        // After storing, the marker is selected and the dialog asks to close.
        ViewCommands.SelectMarkerCommand.Execute(_markerVO);

        OnRequestClose(this, new EventArgs());
    }

    #endregion

    #region IValidationControl

    // If a property implementing this interface has ValidationRules, this will tell the BOB if there are uncleared errors.
    public bool HasErrors { get; set; }

    #endregion
}
