using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace ELREVEX.Views.ExportLog
{
    /// <summary>
    /// Represents a view model for a survey export column group. 
    /// This class is used to encapsulate the group-level data and behaviors of a survey export column group in a view.
    /// </summary>
    public partial class SurveyExportColumnGroupVM : ObservableObject
    {
        #region Events

        /// <summary>
        /// Event that fires when the IsExportWholeGroupWanted property changes.
        /// This is used to notify subscribers that the property has a new value
        /// </summary>
        public event EventHandler IsExportWantedChanged;

        #endregion

        #region Observable properties

        /// <summary>
        /// Observable property to keep track of GroupName
        /// </summary>
        [ObservableProperty]
        private string _groupName;

        /// <summary>
        /// Observable property to keep track of boolean is group selected
        /// </summary>
        [ObservableProperty]
        private bool? _isExportWholeGroupWanted = false;

        /// <summary>
        /// Observable property to keep track of boolean is expanded
        /// </summary>
        [ObservableProperty]
        private bool _isExpanded;

        /// <summary>
        /// Observable property to keep track of all columns in a single group
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<SurveyExportColumnVM> _columns = new();

        #endregion

        /// <summary>
        /// Constructor for the SurveyExportColumnGroupVM class. It sets up a change listener for the Columns collection.
        /// </summary>
        public SurveyExportColumnGroupVM()
        {
            // Columns is assigned only after its field initializer runs, so the subscription made
            // here covers the initial collection; OnColumnsChanging moves it when the collection
            // is replaced.
            Columns.CollectionChanged += Columns_CollectionChanged;
        }

        /// <summary>
        /// Listener for changes in the Columns collection. It subscribes to the IsExportWantedChanged event of each SurveyExportColumnVM object in the new items.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">The event data.</param>
        private void Columns_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add is handled, so a column that is removed or replaced stays subscribed and
            // keeps updating this group.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Each added column is subscribed once per Add event; adding the same instance
                // twice subscribes it twice.
                foreach (var newItem in e.NewItems)
                {
                    if (newItem is SurveyExportColumnVM item)
                    {
                        item.IsExportWantedChanged += OnIsColumnSelectedChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Called when the IsExportWanted property of an SurveyExportColumnVM object changes.
        /// Updates the IsExportWholeGroupWanted property of the group based on the selection status of the child items.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">The event data.</param>
        private void OnIsColumnSelectedChanged(object? sender, EventArgs e)
        {
            // The group state has three values: every column wanted gives true, some gives null
            // (mixed), none gives false. An empty group has no wanted column and so gives false.
            if (Columns.Any(x => x.IsExportWanted)
                && Columns.All(x => x.IsExportWanted))
            {
                // Setting true here re-enters OnIsExportWholeGroupWantedChanged, which sets every
                // column to true again; those columns are already true, so the property setters do
                // not raise again and the loop ends.
                IsExportWholeGroupWanted = true;
            }
            else if (Columns.Any(x => x.IsExportWanted)
                && !Columns.All(x => x.IsExportWanted))
            {
                // Null is the mixed state; OnIsExportWholeGroupWantedChanged leaves the columns
                // unchanged for null, so partial selections survive.
                IsExportWholeGroupWanted = null;
            }
            else
            {
                // Setting false pushes false to every column, but that only runs when no column is
                // wanted, so no selection is lost.
                IsExportWholeGroupWanted = false;
            }
        }

        /// <summary>
        /// Expands the property.
        /// </summary>
        [RelayCommand]
        private void Expand()
        {
            IsExpanded = true;
        }

        /// <summary>
        /// Collapses the property.
        /// </summary>
        [RelayCommand]
        private void Collapse()
        {
            IsExpanded = false;
        }

        /// <summary>
        /// Switches the property to the opposite value.
        /// </summary>
        [RelayCommand]
        private void ToggleExpand()
        {
            IsExpanded = !IsExpanded;
        }

        /// <summary>
        /// Sets the status of the export columns. If the parameter is true, sets all columns to export.
        /// If the parameter is false, sets all columns to not export.
        /// </summary>
        /// <param name="val">The status to set for the export columns.</param>
        [RelayCommand]
        public void SetExportColumnsStatus(bool val)
        {
            if (val)
            {
                SetExportAllColumns();
            }
            else
            {
                SetExportNoColumns();
            }
        }

        /// <summary>
        /// Sets all columns to export.
        /// </summary>
        [RelayCommand]
        public void SetExportAllColumns()
        {
            foreach (SurveyExportColumnVM col in Columns)
            {
                col.IsExportWanted = true;
            }
        }

        /// <summary>
        /// Sets all columns to not export.
        /// </summary>
        [RelayCommand]
        public void SetExportNoColumns()
        {
            foreach (SurveyExportColumnVM col in Columns)
            {
                col.IsExportWanted = false;
            }
        }

        /// <summary>
        /// Sets the export status of latitude and longitude columns. If the parameter is true, sets the columns to export.
        /// If the parameter is false, sets the columns to not export.
        /// </summary>
        /// <param name="exportLatLong">The status to set for latitude and longitude columns.</param>
        [RelayCommand]
        public void SetExportLatLong(bool exportLatLong)
        {
            // Matching is a case-sensitive substring test on Header, so any header containing
            // "Latitude" or "Longitude" counts, and a null Header throws.
            IEnumerable<SurveyExportColumnVM> latLongCols = Columns.Where(col => col.Header.Contains("Latitude") || col.Header.Contains("Longitude"));

            foreach (SurveyExportColumnVM col in latLongCols)
            {
                col.IsExportWanted = exportLatLong;
            }
        }

        /// <summary>
        /// Sets the export status of UTM columns. If the parameter is true, sets the columns to export.
        /// If the parameter is false, sets the columns to not export.
        /// </summary>
        /// <param name="exportUTM">The status to set for UTM columns.</param>
        [RelayCommand]
        public void SetExportUTM(bool exportUTM)
        {
            // Grid columns are taken as every column that is not latitude or longitude, so this
            // sets all other columns in the group too, not just ones named for the grid.
            IEnumerable<SurveyExportColumnVM> utmCols = Columns.Where(col => !col.Header.Contains("Latitude") && !col.Header.Contains("Longitude"));

            foreach (SurveyExportColumnVM col in utmCols)
            {
                col.IsExportWanted = exportUTM;
            }
        }

        #region Automatically generated partial methods
        /// <summary>
        /// Runs before the field is replaced, so _columns is still the old collection. Columns
        /// already in the new collection get no item subscription, because no Add event is raised
        /// for them.
        /// </summary>
        partial void OnColumnsChanging(ObservableCollection<SurveyExportColumnVM> value)
        {
            // Remove the CollectionChanged subscription from the old value and replace with the new value.
            _columns.CollectionChanged -= Columns_CollectionChanged;
            value.CollectionChanged += Columns_CollectionChanged;
        }

        /// <summary>
        /// Only true or false is pushed down to the columns; null comes from a mixed child state
        /// and must not overwrite it.
        /// </summary>
        partial void OnIsExportWholeGroupWantedChanged(bool? value)
        {
            if (value != null)
            {
                if (value == true)
                {
                    SetExportAllColumns();
                }
                else
                {
                    SetExportNoColumns();
                }
            }

            // Raised for every change, including null, so listeners see mixed states as well as
            // whole-group toggles.
            IsExportWantedChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
