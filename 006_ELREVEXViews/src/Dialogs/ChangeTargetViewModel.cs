/*
 * Backs the add/edit target dialog and reports validation errors to WPF through
 * INotifyDataErrorInfo. A ValidationEngine holds a required-field rule for TargetName and runs on
 * each TargetName assignment. Its ErrorsChanged events are re-raised with this view model as
 * sender. SetTargetVO fixes the mode once from the Id, fills an unset range from the survey, looks
 * up a GPS location at the target time, and splits the times for binding. SaveCommand refuses
 * while errors remain, writes fields onto the value object as it checks them, then calls ITarget
 * Add or Edit and raises OnRequestClose.
 */
using ELREVEX.Infrastructure.VO;
using System.Windows;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using ELREVEX.Infrastructure;
using Prism.Commands;
using Unity;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Model;
using ELREVEX.Views.Utilities;
using ELREVEX.Views.ValidationSystem;

namespace ELREVEX.Views.Dialogs
{
    public class ChangeTargetViewModel : BaseDialogViewModel, INotifyDataErrorInfo
    {
        private const string _addTitle = "Add Target";
        private const string _editTitle = "Edit Target";

        private ISurvey _survey;
        private ITarget _target;
        private IGPS _gps;
        private ValidationEngine _validationEngine;
        private DialogMode _mode;
        /// <summary>
        /// Makes the first SetMode call final. A later SetTargetVO with a different Id keeps the
        /// original mode and title.
        /// </summary>
        private bool _isModeSet;
        private string _title;
        private TargetVO _targetVO = new TargetVO();
        private string _targetName = string.Empty;
        private DateTime _startDate;
        private DateTime _endDate;
        private string _startTimeString;
        private string _endTimeString;
        private string _notes;
        private readonly string _timeFormat = Utils.TimeFormat;
        private string _geoLocationString;
        private bool _isDeleteMarkerButtonEnabled;

        public override event EventHandler OnRequestClose;
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public string Title
        {
            get => _title;
            private set => SetValue(ref _title, value);
        }
        public string TargetName
        {
            get => _targetName;
            set
            {
                // ValidateProperty checks the incoming value before SetValue stores it. It uses
                // the rules that InitializeValidation registered in the constructor.
                _validationEngine.ValidateProperty(value, nameof(TargetName));
                SetValue(ref _targetName, value);
            }
        }
        public DateTime StartDate
        {
            get => _startDate;
            set => SetValue(ref _startDate, value);
        }
        public DateTime EndDate
        {
            get => _endDate;
            set => SetValue(ref _endDate, value);
        }
        public string StartTimeString
        {
            get => _startTimeString;
            set => SetValue(ref _startTimeString, value);
        }
        public string EndTimeString
        {
            get => _endTimeString;
            set => SetValue(ref _endTimeString, value);
        }
        public string Notes
        {
            get => _notes;
            set => SetValue(ref _notes, value);
        }
        public string GeoLocationString
        {
            get => _geoLocationString;
            set => SetValue(ref _geoLocationString, value);
        }
        public bool IsDeleteButtonEnabled
        {
            get => _isDeleteMarkerButtonEnabled;
            private set => SetValue(ref _isDeleteMarkerButtonEnabled, value);
        }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand CopyLocationCommand { get; private set; }
        /// <summary>
        /// Delegates to the engine, so HasErrors and GetErrors describe the same error state.
        /// </summary>
        public bool HasErrors => _validationEngine.HasErrors;

        public ChangeTargetViewModel(IUnityContainer container, ISurvey survey, ITarget target, IGPS gps)
        {
            _survey = survey;
            _target = target;
            _gps = gps;
            _validationEngine = new ValidationEngine();
            // Subscribed before any property is set, so the first TargetName validation can
            // already raise ErrorsChanged.
            _validationEngine.ErrorsChanged += _validationEngine_ErrorsChanged;
            InitializeCommands();
            InitializeValidation();
        }

        private void _validationEngine_ErrorsChanged(object sender, DataErrorsChangedEventArgs e)
        {
            // Passes on only the property name, with this view model as sender rather than the
            // engine.
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(e.PropertyName));
        }

        private void InitializeValidation()
        {
            // Only TargetName has rules here. The times and the survey bounds are checked by hand
            // in SaveTarget.
            _validationEngine.ValidationRules.Add(nameof(TargetName),
                new List<ValidationRule>
                {
                    new ValidationRules.RequiredFieldRule()
                });
        }

        public void SetTargetVO(TargetVO targetVO)
        {
            _targetVO = targetVO;
            UpdateTargetVOProperties();
        }

        private void InitializeCommands()
        {
            DeleteCommand = new DelegateCommand(delete);
            SaveCommand = new DelegateCommand(save);
            CopyLocationCommand = new DelegateCommand(copyLocation);
        }

        private void delete()
        {
            if (_mode == DialogMode.Edit)
            {
                _target.Delete(_targetVO);
            }
            OnRequestClose.Invoke(this, new EventArgs());
        }

        private void save()
        {
            SaveTarget();
        }

        private void copyLocation()
        {
            // Location is filled on load from GPS readings when it is absent. It stays null when
            // that lookup finds nothing, and SaveTarget does not set it.
            var location = _targetVO.Location;
            if (location == null)
            {
                MessageBox.Show("Location not determined. Save marker first to set the location");
                return;
            }
            if (!location.IsValid())
            {
                MessageBox.Show("Location not available.");
                return;
            }
            ClipboardHelper.CopyLocationToClipboard(location);
            MessageBox.Show("Target Location Copied to Clipboard");
        }

        private void UpdateTargetVOProperties()
        {
            // A negative Id selects Add mode. Zero and above select Edit mode, which enables the
            // delete button.
            if (_targetVO.Id < 0)
            {
                SetMode(DialogMode.Add);
            }
            else
            {
                SetMode(DialogMode.Edit);
            }
            // Assigned through the property, so the loaded name is validated at once.
            TargetName = _targetVO.Name;
            // Here an unset range means both ends are MinValue. The default range is then the
            // whole survey span, unlike the survey line dialog, which uses the view selection.
            if (_targetVO.Start == DateTime.MinValue && _targetVO.End == DateTime.MinValue)
            {
                _targetVO.SetRange(_survey.StartTime, _survey.EndTime);
            }
            StartDate = _targetVO.Start.Date;
            EndDate = _targetVO.End.Date;
            StartTimeString = _targetVO.Start.ToString(_timeFormat);
            EndTimeString = _targetVO.End.ToString(_timeFormat);
            Notes = _targetVO.Notes;
            // The position is looked up at TargetTime. The result is stored on the value object,
            // so it goes with the object to Add or Edit.
            if (_targetVO.Location == null)
            {
                _targetVO.Location = _gps.GPSReadings.GetFishLocation(_targetVO.TargetTime);
            }
            if (_targetVO.Location == null)
            {
                GeoLocationString = "No Location Found";
            }
            else
            {
                // Shows two lines: latitude/longitude first, then UTM.
                GeoLocationString = _targetVO.Location?.LatLonString + "\n" + _targetVO.Location?.UtmString;
            }
        }

        private void SetMode(DialogMode selectedMode)
        {
            if (_isModeSet)
            {
                return;
            }
            _mode = selectedMode;
            _isModeSet = true;

            if (_mode == DialogMode.Add)
            {
                Title = _addTitle;
                IsDeleteButtonEnabled = false;
            }
            else
            {
                Title = _editTitle;
                IsDeleteButtonEnabled = true;
            }
        }

        private void SaveTarget()
        {
            // Builds one message that lists each property with errors: its name, a newline, then
            // its messages joined by newlines. Saving stops until the errors are cleared.
            if (_validationEngine.HasErrors)
            {
                var msg = string.Empty;
                _validationEngine.Errors.ForEach(prop =>
                {
                    msg += prop.Key;
                    msg += Environment.NewLine;
                    msg += string.Join(Environment.NewLine,prop.Value);
                });
                MessageBox.Show(msg, "Unresolved Errors");
                return;
            }

            if (string.IsNullOrEmpty(TargetName))
            {
                MessageBox.Show("Please enter a Line Name.", "Invalid Line Name");
                return;
            }
            _targetVO.Name = TargetName;

            // Start and End are written onto _targetVO as each is checked. A failed later check
            // therefore leaves the object partly updated; for example, an end past the survey
            // leaves the new Start already stored.
            _targetVO.Start = StartDate;
            if (!TimeSpan.TryParse(StartTimeString, out TimeSpan startTime))
            {
                MessageBox.Show("Please ensure that the entered Start Time matches the format hh:mm:ss.fff.", "Invalid Start Time");
                return;
            }
            // Adds the parsed time of day to the midnight date. For example, '09:30:00' on
            // StartDate gives 09:30 of that day.
            _targetVO.Start = _targetVO.Start.Add(startTime);
            if (_targetVO.Start < _survey.StartTime)
            {
                MessageBox.Show("Selected Start Time is before the start of the survey.", "Invalid Start Time");
                return;
            }

            _targetVO.End = EndDate;
            if (!TimeSpan.TryParse(EndTimeString, out TimeSpan endTime))
            {
                MessageBox.Show("Please ensure that the entered End Time matches the format hh:mm:ss.fff.", "Invalid End Time");
                return;
            }
            _targetVO.End = _targetVO.End.Add(endTime);
            if (_targetVO.End > _survey.EndTime)
            {
                MessageBox.Show("Selected End Time is after the end of the survey.", "Invalid End Time");
                return;
            }

            if (_targetVO.End < _targetVO.Start)
            {
                MessageBox.Show("Please ensure that the Start Time is earlier than the End Time.", "Invalid Start/End Time");
                return;
            }

            // A target time that falls outside the edited range, for example after the range is
            // narrowed, is moved to Center. Whether the endpoints count as inside depends on
            // IsBetween.
            if (_targetVO.TargetTime.IsBetween(_targetVO.Start, _targetVO.End) == false)
            {
                _targetVO.TargetTime = _targetVO.Center;
            }

            _targetVO.Notes = Notes;

            // The mode fixed at load decides between Edit and Add.
            if (_mode == DialogMode.Edit)
            {
                _target.Edit(_targetVO);
            }
            else
            {
                _target.Add(_targetVO);
            }
            OnRequestClose.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// The INotifyDataErrorInfo lookup. It returns whatever the engine holds for the named
        /// property.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            return _validationEngine.GetErrors(propertyName);
        }
    }
}
