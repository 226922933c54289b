using CommunityToolkit.Mvvm.ComponentModel;
using ELREVEX.Model.Export.Survey;
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace ELREVEX.Views.ExportLog
{
    /// <summary>
    /// Represents a view model for a survey export column. This class is used to encapsulate the data and behaviors of a
    /// survey export column in a view.
    /// </summary>
    public partial class SurveyExportColumnVM : ObservableObject
    {
        /// <summary>
        /// Event that fires when the IsExportWanted property changes.
        /// This is used to notify subscribers that the property has a new value
        /// </summary>
        public event EventHandler IsExportWantedChanged;

        /// <summary>
        /// Header is read once in Copy; later changes to the column's Header are not reflected
        /// here.
        /// </summary>
        public SurveyExportColumnVM(SurveyExportColumn column)
        {
            Copy(column);
        }

        #region Observable properties

        /// <summary>
        /// Observable property to keep track of boolean is selected
        /// </summary>
        [ObservableProperty]
        private bool _isExportWanted;

        #endregion

        /// <summary>
        /// Copies the properties of a SurveyExportColumn object to this object.
        /// </summary>
        /// <param name="col">The SurveyExportColumn object to copy from.</param>
        public void Copy(SurveyExportColumn col)
        {
            // Stored in SurveyExportColumn; the separate Column property is left unset here.
            this.SurveyExportColumn = col;
            Header = col.Header;
        }

        public SurveyExportColumn Column { get; set; }

        public SurveyExportColumn SurveyExportColumn { get; set; }

        public string Header { get; set; }

        #region Automatically generated partial methods
        /// <summary>
        /// The group recomputes its whole-group state from this event, so it fires only when the
        /// value actually changes, as the generated setter skips equal values.
        /// </summary>
        partial void OnIsExportWantedChanged(bool value)
        {
            IsExportWantedChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
