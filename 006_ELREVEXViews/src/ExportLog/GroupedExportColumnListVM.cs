/*
 * Holds the groups of export columns, turns per-column selection into the tri-state
 * ExportAllGroups and fans bulk commands out to each group. Groups added to the collection get the
 * group's IsExportWantedChanged hooked up, so any change recomputes the aggregate. When the Groups
 * collection is replaced, the collection-change subscription moves to the new collection.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System;

namespace ELREVEX.Views.ExportLog
{
    public partial class GroupedExportColumnListVM : ObservableObject
    {
        /// <summary>
        /// Changes raise IsExportWantedChanged through the generated OnIsExportWantedChanged hook.
        /// </summary>
        [ObservableProperty]
        private bool _isExportWanted;

        public event EventHandler IsExportWantedChanged;

        /// <summary>
        /// True when every column is wanted, null when only some are, false when none are.
        /// </summary>
        [ObservableProperty]
        bool? _exportAllGroups = false;

        [ObservableProperty]
        ObservableCollection<SurveyExportColumnGroupVM> _groups = new();

        public GroupedExportColumnListVM()
        {
            Groups.CollectionChanged += Groups_CollectionChanged;
        }

        partial void OnIsExportWantedChanged(bool value)
        {
            IsExportWantedChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs before the field is reassigned, so the old collection is unhooked and only the
        /// current one reports changes.
        /// </summary>
        partial void OnGroupsChanging(ObservableCollection<SurveyExportColumnGroupVM> value)
        {
            _groups.CollectionChanged -= Groups_CollectionChanged;
            value.CollectionChanged += Groups_CollectionChanged;
        }

        private void Groups_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add actions subscribe groups; other collection actions are ignored.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var group in e.NewItems)
                {
                    var newVm = group as SurveyExportColumnGroupVM;
                    if (newVm != null)
                    {
                        newVm.IsExportWantedChanged += OnIsColumnSelectedChanged;
                    }
                }
            }
        }


        /// <summary>
        /// Counts wanted columns across all groups: 5 of 5 gives true, 3 of 5 gives null and 0
        /// gives false.
        /// </summary>
        private void OnIsColumnSelectedChanged(object? sender, EventArgs e)
        {
            if (Groups.SelectMany(g => g.Columns).Count(c => c.IsExportWanted) > 0)
                if (Groups.SelectMany(g => g.Columns).Count(c => c.IsExportWanted) == Groups.SelectMany(g => g.Columns).Count())
                    ExportAllGroups = true;
                else
                    ExportAllGroups = null;
            else
                ExportAllGroups = false;
        }

        /// <summary>
        /// The generated SetExportAllCommand delegates to each group; ExportAllGroups then updates
        /// through the groups' change events.
        /// </summary>
        [RelayCommand]
        private void SetExportAll()
        {
            foreach (var group in Groups) group.SetExportAllColumns();
        }


        [RelayCommand]
        private void SetExportNone()
        {
            foreach (var group in Groups) group.SetExportNoColumns();
        }

        /// <summary>
        /// Each group's own command runs with a null parameter; Collapse and ToggleExpand do the
        /// same.
        /// </summary>
        [RelayCommand]
        private void Expand()
        {
            foreach (var group in Groups)
                group.ExpandCommand.Execute(null);
        }

        [RelayCommand]
        private void Collapse()
        {
            foreach (var group in Groups)
                group.CollapseCommand.Execute(null);
        }
        
        [RelayCommand]
        private void ToggleExpand()
        {
            foreach (var group in Groups)
                group.ToggleExpandCommand.Execute(null);
        }

    }

}
