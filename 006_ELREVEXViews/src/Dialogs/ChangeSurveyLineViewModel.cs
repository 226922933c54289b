/*
 * Backs the add/edit survey line dialog. SetSurveyLineVO loads a value object and fixes the dialog
 * mode once, from the object's Id. It then splits the start and end into separate date and
 * time-string properties for binding. SaveCommand re-joins those fields and checks the name, the
 * parsed times and the survey bounds. It then passes the object to ISurveyLine Add or Edit and
 * raises OnRequestClose. DeleteCommand deletes only in Edit mode but raises OnRequestClose in both
 * modes.
 */
using ELREVEX.Infrastructure.VO;
using System.Windows;
using System.Windows.Controls;
using System;
using Prism.Commands;
using Unity;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Model;
using ELREVEX.Views.Utilities;

namespace ELREVEX.Views.Dialogs
{
    public class ChangeSurveyLineViewModel : BaseDialogViewModel
    {
        private const string _addTitle = "Add Survey Line" ;
        private const string _editTitle = "Edit Survey Line";

        private ISurvey _survey;
        private ISurveyLine _surveyLine;
        private DialogMode _mode;
        /// <summary>
        /// Makes the first SetMode call final. A later SetSurveyLineVO with a different Id keeps
        /// the original mode and title.
        /// </summary>
        private bool _isModeSet;
        private string _title;
        /// <summary>
        /// Replaced by SetSurveyLineVO. Save and delete work on whichever instance is held here.
        /// </summary>
        private SurveyLineVO _surveyLineVO = new SurveyLineVO();
        private string _lineName = string.Empty;
        private DateTime _startDate;
        private DateTime _endDate;
        private string _startTimeString;
        private string _endTimeString;
        private readonly string _timeFormat = Utils.TimeFormat;
        private bool _isDeleteMarkerButtonEnabled;

        public IViewSelectionModel ViewSelectionModel { get; }
        public override event EventHandler OnRequestClose;
        public string Title
        {
            get => _title;
            private set => SetValue(ref _title, value);
        }
        public string LineName
        {
            get => _lineName;
            set => SetValue(ref _lineName, value);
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
        public bool IsDeleteMarkerButtonEnabled
        {
            get => _isDeleteMarkerButtonEnabled;
            private set => SetValue(ref _isDeleteMarkerButtonEnabled, value);
        }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }

        public ChangeSurveyLineViewModel(IUnityContainer container, ISurvey survey, ISurveyLine surveyLine, IViewSelectionModel vsm)
        {
            ViewSelectionModel = vsm;
            _survey = survey;
            _surveyLine = surveyLine;
            InitializeCommands();
        }

        public void SetSurveyLineVO(SurveyLineVO surveyLineVO)
        {
            _surveyLineVO = surveyLineVO;
            UpdateSurveyLineVOProperties();
        }

        private void UpdateSurveyLineVOProperties()
        {
            // A negative Id selects Add mode. Zero and above select Edit mode, which also enables
            // the delete button.
            if (_surveyLineVO.Id < 0)
            {
                SetMode(DialogMode.Add);
            }
            else
            {
                SetMode(DialogMode.Edit);
            }
            // A Start of MinValue together with an End of MaxValue counts as no range set. The
            // range is then taken from the current view selection, so a new line defaults to what
            // is selected.
            if (_surveyLineVO.Start == DateTime.MinValue && _surveyLineVO.End == DateTime.MaxValue)
            {
                _surveyLineVO.SetRange(ViewSelectionModel.SelectionStartTime, ViewSelectionModel.SelectionEndTime);
            }
            // The date part and the time-of-day are kept apart. For example, a start of
            // 14:05:30.250 gives StartDate at midnight of that day, and StartTimeString holds the
            // time formatted with Utils.TimeFormat. SaveSurveyLine adds the two back together.
            StartDate = _surveyLineVO.Start.Date;
            EndDate = _surveyLineVO.End.Date;
            StartTimeString = _surveyLineVO.Start.ToString(_timeFormat);
            EndTimeString = _surveyLineVO.End.ToString(_timeFormat);
            LineName = _surveyLineVO.LineName;
        }

        private void InitializeCommands()
        {
            DeleteCommand = new DelegateCommand(delete);
            SaveCommand = new DelegateCommand(save);
        }

        private void delete()
        {
            if (_mode == DialogMode.Edit)
            {
                _surveyLine.Delete(_surveyLineVO);
            }
            // Closes in both modes, so Delete in Add mode only dismisses the dialog without
            // calling the model.
            OnRequestClose.Invoke(this, new EventArgs());
        }

        private void save()
        {
            SaveSurveyLine();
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
                IsDeleteMarkerButtonEnabled = false;
            }
            else
            {
                Title = _editTitle;
                IsDeleteMarkerButtonEnabled = true;

            }
        }

        private void SaveSurveyLine()
        {
            // Checks run in order and stop at the first failure, which shows a message box and
            // leaves the dialog open. LineName is written to the value object before the time
            // checks, so a later failure still leaves the new name on _surveyLineVO.
            if (string.IsNullOrEmpty(LineName))
            {
                MessageBox.Show("Please enter a Line Name.", "Invalid Line Name");
                return;
            }
            _surveyLineVO.LineName = LineName;

            var newStartTime = StartDate;
            // The typed text is parsed as a TimeSpan and added to the midnight date. For example,
            // '13:45:00.500' on StartDate gives 13:45:00.5 of that day.
            if (!TimeSpan.TryParse(StartTimeString, out TimeSpan startTime))
            {
                MessageBox.Show("Please ensure that the entered Start Time matches the format hh:mm:ss.fff.", "Invalid Start Time");
                return;
            }
            newStartTime = newStartTime.Add(startTime);
            // The start may not be earlier than the survey start, and the end may not be later
            // than the survey end. Times equal to either bound pass.
            if (newStartTime < _survey.StartTime)
            {
                MessageBox.Show("Selected Start Time is before the start of the survey.", "Invalid Start Time");
                return;
            }

            var newEndTime = EndDate;
            if (!TimeSpan.TryParse(EndTimeString, out TimeSpan endTime))
            {
                MessageBox.Show("Please ensure that the entered End Time matches the format hh:mm:ss.fff.", "Invalid End Time");
                return;
            }
            newEndTime = newEndTime.Add(endTime);
            if (newEndTime > _survey.EndTime)
            {
                MessageBox.Show("Selected End Time is after the end of the survey.", "Invalid End Time");
                return;
            }

            // Equal start and end pass, so a zero-length line is accepted.
            if (newEndTime < newStartTime)
            {
                MessageBox.Show("Please ensure that the Start Time is earlier than the End Time.", "Invalid Start/End Time");
                return;
            }
            // The range is written to the object only after every check has passed.
            _surveyLineVO.SetRange(newStartTime, newEndTime);

            // The mode fixed at load, not the current Id, decides between Edit and Add.
            if (_mode == DialogMode.Edit)
            {
                _surveyLine.Edit(_surveyLineVO);
            }
            else
            {
                _surveyLine.Add(_surveyLineVO);
            }
            OnRequestClose.Invoke(this, new EventArgs());
        }
    }
}
