/*
 * Shows the marker model as a list of group view models for a WPF view and handles drag-and-drop,
 * selection, editing, deletion with undo, import and export for it. Handlers subscribed in the
 * constructor rebuild the groups from the model on the UI thread when marker, group or visibility
 * events arrive. Each rebuild carries a known group's selected, visible and expanded flags across.
 * Most commands act by running commands of the selected group and marker view models, or the
 * shared ViewCommands, rather than editing the model here. Deletion and undo share the _deleted
 * list: delete pushes an empty batch, the next rebuild fills the newest batch with the view models
 * flagged as deleted, and undelete restores and removes that batch.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GongSolutions.Wpf.DragDrop;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Dialogs;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Views.Events;
using Prism.Commands;
using Prism.Events;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Prism.Mvvm;

namespace ELREVEX.Views.MarkerList
{
    /// <summary>
    /// Implements IDropTarget so the list can take markers dragged onto a group: DragOver decides
    /// whether a drop is offered and Drop reassigns the markers.
    /// </summary>
    public class MarkerListViewModel : BaseViewModel, IDropTarget
    {
        private const double _undelteTimeframe = 0.5;
        private IMarker _marker;
        /// <summary>
        /// Undo stack of deletion batches, newest last. delete pushes an empty batch, RefreshGroups
        /// appends deleted view models to whichever batch is last, and undelete restores and pops
        /// that batch. The batches hold the view model instances from before a rebuild, not the
        /// ones shown afterwards.
        /// </summary>
        private List<DeleteAndRestoreCollection> _deleted = new List<DeleteAndRestoreCollection>();
        private IEventAggregator _eventAggregator;
        private IViewSelectionModel _viewSelectionModel;

        /// <summary>
        /// Tokens kept so the finalizer can unsubscribe the matching handlers.
        /// </summary>
        private SubscriptionToken _markerChangedEventToken;
        private SubscriptionToken _markerGroupChangedEventToken;
        private SubscriptionToken _markerGroupVisibilityEventToken;
        private SubscriptionToken _viewSelectionChangedEventToken;


        /// <summary>
        /// Computed on each read, so it reflects the stack at that moment; true while at least one
        /// batch is stacked.
        /// </summary>
        public bool CanUndo { get { return _deleted.Any(); } }
        /// <summary>
        /// Computed on each read by rebuilding both selection lists; true if any group, or any
        /// marker inside any group, is selected.
        /// </summary>
        public bool CanDelete { get { return GetSelectedMarkerVMs().Any() || GetSelectedMarkerGroupVMs().Any(); } }

        public DelegateCommand ExpandAllCommand { get; private set; }
        public DelegateCommand CollapseAllCommand { get; private set; }
        public DelegateCommand<SelectionChangedEventArgs> ChangeSelectionCommand { get; private set; }
        public DelegateCommand ClearSelectionsCommand { get; private set; }
        public DelegateCommand AddMarkerGroupCommand { get; private set; }
        public DelegateCommand AddMarkerCommand { get; private set; }
        public DelegateCommand EditCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand UndeleteCommand { get; private set; }
        public DelegateCommand ImportMarkersCommand { get; private set; }
        public DelegateCommand ExportSelectedGroupsCommand { get; private set; }
        public DelegateCommand ExportAllGroupsCommand { get; private set; }

        /// <summary>
        /// RefreshGroups replaces the contents of this instance with Clear and AddRange rather than
        /// assigning a new collection, so bindings to it stay attached.
        /// </summary>
        public ObservableCollection<MarkerGroupViewModel> MarkerVMsGrouped { get; set; } = new ObservableCollection<MarkerGroupViewModel>();

        /// <summary>
        /// The first group list comes from InitializeGroups, so it follows the model's group order;
        /// later rebuilds sort by group name.
        /// </summary>
        public MarkerListViewModel(IMarker marker, IEventAggregator eventAggregator, IViewSelectionModel viewSelectionModel)
        {
            _marker = marker;
            _eventAggregator = eventAggregator;
            _viewSelectionModel = viewSelectionModel;
            InitializeEvents();
            InitializeProperties();
            InitializeCommands();
        }

        /// <summary>
        /// Unsubscribes each handler whose token was stored; it runs only when the garbage
        /// collector finalizes the object.
        /// </summary>
        ~MarkerListViewModel()
        {
            if (_markerChangedEventToken != null)
            {
                _eventAggregator.GetEvent<MarkerDataEvent>().Unsubscribe(_markerChangedEventToken);
            }

            if (_markerGroupChangedEventToken != null)
            {
                _eventAggregator.GetEvent<MarkerGroupDataEvent>().Unsubscribe(_markerGroupChangedEventToken);
            }

            if (_markerGroupVisibilityEventToken != null)
            {
                _eventAggregator.GetEvent<NotifyMarkerVisibilityEvent>().Unsubscribe(_markerGroupVisibilityEventToken);
            }

            if (_viewSelectionChangedEventToken != null)
            {
                _eventAggregator.GetEvent<ViewSelectionChangedEvent>().Unsubscribe(_viewSelectionChangedEventToken);
            }
        }

        /// <summary>
        /// Collects the dragged markers whether the library hands over a single MarkerViewModel or
        /// a List&lt;object&gt; of mixed items, ignoring anything else. Only when at least one
        /// marker is over a group does it expand that group, highlight it and set the Move effect;
        /// otherwise it sets nothing on dropInfo. Example: a list of two markers and one group
        /// dragged over a group header yields two markers, so the header is highlighted.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            var markersToDrag = new List<MarkerViewModel>();
                
            if (dropInfo.Data is List<object>)
            {
                foreach (var obj in dropInfo.Data as List<object>)
                {
                    if (obj is MarkerViewModel markerVM)
                    {
                        markersToDrag.Add(markerVM);
                    }
                }
            }

            if (dropInfo.Data is MarkerViewModel)
            {
                markersToDrag.Add(dropInfo.Data as MarkerViewModel);
            }

            if (markersToDrag.Any() && dropInfo.TargetItem is MarkerGroupViewModel)
            {
                try
                {
                    var group = dropInfo.TargetItem as MarkerGroupViewModel;
                    group.IsExpanded = true;
                }
                catch (System.InvalidCastException)
                {

                }

                dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                dropInfo.Effects = DragDropEffects.Move;
                return;
            }
        }

        /// <summary>
        /// Moves dropped markers into the group under the pointer; a drop onto anything other than
        /// a group is ignored. A List&lt;object&gt; is walked item by item, and items that are not
        /// a MarkerViewModel fail the cast and are skipped, so the markers in a mixed list still
        /// move.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            if (dropInfo == null)
            {
                return;
            }

            if (dropInfo.TargetItem is MarkerGroupViewModel)
            {
                var targetGroupVM = dropInfo.TargetItem as MarkerGroupViewModel;

                if (dropInfo.Data is MarkerViewModel) //just add to target group (when dragging to expander for example)
                {
                    var markerVM = dropInfo.Data as MarkerViewModel;
                    ChangeMarkerGroup(markerVM, targetGroupVM);
                }
                else if (dropInfo.Data is List<object>)
                {
                    foreach (var obj in (dropInfo.Data as List<object>))
                    {
                        try
                        {
                            var markerVM = (MarkerViewModel)obj;
                            ChangeMarkerGroup(markerVM, targetGroupVM);
                        }
                        catch (System.InvalidCastException)
                        {

                        }
                    }
                }
                return;
            }
        }

        /// <summary>
        /// Copies the target group's id, color and name onto the marker view model, then calls
        /// UpdateModel so all three fields are written back together. Example: moving a marker to
        /// group 3 named A gives it GroupID 3, group 3's color and the name A.
        /// </summary>
        private void ChangeMarkerGroup(MarkerViewModel newGroupMember, MarkerGroupViewModel group)
        {
            newGroupMember.GroupID = group.GroupID;
            newGroupMember.GroupColor = group.GroupColor;
            newGroupMember.GroupName = group.GroupName;
            newGroupMember.UpdateModel();
        }


        /// <summary>
        /// Returns a new list of the selected groups in display order. The list is empty rather
        /// than null when nothing is selected, so callers can use Any and Last without a null
        /// check.
        /// </summary>
        public List<MarkerGroupViewModel> GetSelectedMarkerGroupVMs()
        {
            List<MarkerGroupViewModel> selectedMarkerGroupVMs = MarkerVMsGrouped.Where(x => x.IsSelected).ToList();
            if (selectedMarkerGroupVMs.Any())
            {
                return selectedMarkerGroupVMs;
            }
            return new List<MarkerGroupViewModel>();
        }

        /// <summary>
        /// Flattens the selected markers of every group into one new list, group by group in
        /// display order. The result is empty, not null, when nothing is selected.
        /// </summary>
        public List<MarkerViewModel> GetSelectedMarkerVMs()
        {
            List<MarkerViewModel> selectedMarkerVMs = new List<MarkerViewModel>();

            var selectedMarkerVMsFromGroups = MarkerVMsGrouped.Select(x => x.GetSelectedMarkerVMs());

            if (selectedMarkerVMsFromGroups.Any())
            {
                foreach (var listVM in selectedMarkerVMsFromGroups)
                {
                    foreach(var markerVM in listVM)
                    {
                        selectedMarkerVMs.Add(markerVM);
                    }
                }
            }

            return selectedMarkerVMs;
        }


        /// <summary>
        /// RefreshGroups reads this before rebuilding, because the rebuilt view models do not carry
        /// the deleted flag.
        /// </summary>
        public List<MarkerGroupViewModel> GetDeletedMarkerGroupVMs()
        {
            List<MarkerGroupViewModel> deletedMarkerGroupVMs = MarkerVMsGrouped.Where(x => x.IsDeleted).ToList();
            if (deletedMarkerGroupVMs.Any())
            {
                return deletedMarkerGroupVMs;
            }
            return new List<MarkerGroupViewModel>();
        }

        /// <summary>
        /// Same flattening as GetSelectedMarkerVMs, but for markers flagged as deleted; their view
        /// models are collected into the undo batch.
        /// </summary>
        public List<MarkerViewModel> GetDeletedMarkerVMs()
        {
            List<MarkerViewModel> deletedMarkerVMs = new List<MarkerViewModel>();

            var deletedMarkerVMsFromGroups = MarkerVMsGrouped.Select(x => x.GetDeletedMarkerVMs());

            if (deletedMarkerVMsFromGroups.Any())
            {
                foreach (var listVM in deletedMarkerVMsFromGroups)
                {
                    deletedMarkerVMs.AddRange(listVM);
                }
            }

            return deletedMarkerVMs;
        }

        /// <summary>
        /// Marker, group and visibility events each lead to a full rebuild. The selection event
        /// only changes flags on the view models already listed.
        /// </summary>
        private void InitializeEvents()
        {
            _markerChangedEventToken = _eventAggregator.GetEvent<MarkerDataEvent>().Subscribe(UpdateMarkers, ThreadOption.UIThread);
            _markerGroupChangedEventToken = _eventAggregator.GetEvent<MarkerGroupDataEvent>().Subscribe(UpdateMarkerGroup, ThreadOption.UIThread);
            _markerGroupVisibilityEventToken = _eventAggregator.GetEvent<NotifyMarkerVisibilityEvent>().Subscribe(UpdateVisibility, ThreadOption.UIThread);
            _viewSelectionChangedEventToken = _eventAggregator.GetEvent<ViewSelectionChangedEvent>().Subscribe(OnViewSelectionChanged, ThreadOption.UIThread);
            _eventAggregator.GetEvent<LaybackChangeDataEvent>().Subscribe(OnLaybackChanged, ThreadOption.UIThread);
        }

        private void UpdateMarkers(MarkerDataEventArgs args)
        {
            // Every marker action rebuilds the groups.
            RefreshGroups();
        }

        /// <summary>
        /// Group changes use the same full rebuild as marker changes; the argument is not read.
        /// </summary>
        private void UpdateMarkerGroup(MarkerGroupDataEventArgs args)
        {
            RefreshGroups();
        }

        /// <summary>
        /// Visibility changes also rebuild everything; the rebuild copies each group's IsVisible
        /// flag from its old view model.
        /// </summary>
        private void UpdateVisibility(NotifyMarkerVisibilityEventArgs args)
        {
            RefreshGroups();
        }

        /// <summary>
        /// Reveals a marker selected elsewhere. It expands the group whose id matches the event's
        /// GroupID, then selects the marker whose MarkerID equals the event's MarkerNumber. An
        /// empty list ends it at once; an empty group or no matching marker ends it with the group
        /// left expanded and no selection made.
        /// </summary>
        private void OnViewSelectionChanged(ViewSelectionChangedEventArgs args)
        {
            if (!MarkerVMsGrouped.Any())
            {
                return;
            }

            var parentGroup = MarkerVMsGrouped.First(x => x.GroupID == args.SelectedMarkerVO.GroupID);
            parentGroup.IsExpanded = true;

            if (!parentGroup.MarkerVMs.Any())
            {
                return;
            }

            MarkerViewModel selectedMarker = parentGroup.MarkerVMs.FirstOrDefault(x => x.MarkerID == args.SelectedMarkerVO.MarkerNumber);
            if (selectedMarker == null)
            {
                return;
            }
            selectedMarker.IsSelected = true;
        }

        private void OnLaybackChanged(LaybackChangeDataEventArgs obj)
        {
        }

        private void InitializeProperties()
        {
            InitializeGroups();
        }

        /// <summary>
        /// Adds one view model per group value object in model order and skips an id already
        /// listed, so a repeated id in the model yields only its first group. It is also the
        /// fallback when RefreshGroups finds the list empty, in which case no flags are carried
        /// over and no sorting is done.
        /// </summary>
        private void InitializeGroups()
        {
            _marker.MarkerGroups
                   .ForEach(markerGroupVo => {
                                           var newGroupVM = new MarkerGroupViewModel(markerGroupVo, _marker, _viewSelectionModel);
                                           if (MarkerVMsGrouped.All(vm => vm.GroupID != markerGroupVo.ID))
                                           {
                                                MarkerVMsGrouped.Add(newGroupVM);
                                           }
                                       });
        }

        /// <summary>
        /// Rebuilds the whole group list from the model. Deleted view models are captured first,
        /// because the new view models replace them and lose the deleted flag; then every group
        /// gets a fresh view model and the list is refilled sorted by group name. Example: model
        /// groups B (id 1) and A (id 2), with id 1 expanded, come out as A then B, with B still
        /// expanded.
        /// </summary>
        private void RefreshGroups()
        {
            ObservableCollection<MarkerGroupViewModel> returnList;
            if (MarkerVMsGrouped.Any())
            {

                //catch the deleted entries pre-update
                if (GetDeletedMarkerGroupVMs().Any())
                {
                    // The deleted groups go into the newest batch, normally the one delete just
                    // pushed; a batch is created here only when the stack is empty, such as after
                    // undelete has emptied it.
                    if (!_deleted.Any())
                    {
                        _deleted.Add(new DeleteAndRestoreCollection());
                    }
                    foreach (var groupVM in GetDeletedMarkerGroupVMs())
                    {
                        _deleted.Last().DeletedMarkerGroups.Add(groupVM);
                    }
                }

                if (GetDeletedMarkerVMs().Any())
                {
                    // Same rule for deleted markers, so a group and its markers deleted in one
                    // step land in the same batch.
                    if (!_deleted.Any())
                    {
                        _deleted.Add(new DeleteAndRestoreCollection());
                    }
                    foreach (var markerVM in GetDeletedMarkerVMs())
                    {
                        _deleted.Last().DeletedMarkers.Add(markerVM);
                    }
                }

                returnList = new ObservableCollection<MarkerGroupViewModel>();

                _marker.MarkerGroups
                        .ForEach(mgVO =>
                        {
                            var newGroupVM = new MarkerGroupViewModel(mgVO, _marker, _viewSelectionModel);
                            // A group id not yet shown gets a fresh view model. A known id keeps
                            // its selected, visible and expanded flags. A deleted flag is not kept,
                            // as the group was saved into the undo list above; the model may still
                            // hold it while it deletes the group's markers one by one.
                            if (MarkerVMsGrouped.All(vm => vm.GroupID != newGroupVM.GroupID)) //just add - doesn't exist yet
                            {
                                returnList.Add(newGroupVM);
                            }
                            else //add with attributes - follow UI observables
                            {
                                //get existing group based on group id
                                var existingGroup = MarkerVMsGrouped.First(g => g.GroupID == newGroupVM.GroupID);

                                newGroupVM.IsSelected = existingGroup.IsSelected;
                                newGroupVM.IsVisible = existingGroup.IsVisible;
                                newGroupVM.IsExpanded = existingGroup.IsExpanded;

                                returnList.Add(newGroupVM);
                            }
                        });

                // The old view models leave the list here; those flagged as deleted stay reachable
                // through _deleted.
                MarkerVMsGrouped.Clear();
                MarkerVMsGrouped.AddRange(returnList.OrderBy(x => x.GroupName));
            }
            else
            {
                InitializeGroups();
            }
        }

        /// <summary>
        /// None of the commands has a can-execute check, so each stays enabled, and the handlers
        /// deal with empty lists or selections themselves.
        /// </summary>
        private void InitializeCommands()
        {
            ExpandAllCommand = new DelegateCommand(expandAll);
            CollapseAllCommand = new DelegateCommand(collapseAll);
            ChangeSelectionCommand = new DelegateCommand<SelectionChangedEventArgs>(changeSelection);
            ClearSelectionsCommand = new DelegateCommand(clearSelected);
            AddMarkerGroupCommand = new DelegateCommand(addMarkerGroup);
            AddMarkerCommand = new DelegateCommand(addMarker);
            EditCommand = new DelegateCommand(edit);
            DeleteCommand = new DelegateCommand(delete);
            UndeleteCommand = new DelegateCommand(undelete);
            ExportSelectedGroupsCommand = new DelegateCommand(exportSelectedGroups);
            ExportAllGroupsCommand = new DelegateCommand(exportAllGroups);
            ImportMarkersCommand = new DelegateCommand(importMarkers);
        }

        /// <summary>
        /// Sets every group expanded; the Any check only skips the loop on an empty list.
        /// </summary>
        private void expandAll()
        {
            if (!MarkerVMsGrouped.Any())
            {
                return;
            }
            foreach (var item in MarkerVMsGrouped)
            {
                item.IsExpanded = true;
            }
        }

        private void collapseAll()
        {
            if (!MarkerVMsGrouped.Any())
            {
                return;
            }
            foreach (var item in MarkerVMsGrouped)
            {
                item.IsExpanded = false;
            }
        }

        /// <summary>
        /// Keeps selected markers within one group. When markers are added, the last added one sets
        /// the group: selected markers in other groups and every selected group are unselected,
        /// then that marker is highlighted on the survey. Example: with marker 5 of group 1
        /// selected, selecting marker 8 of group 2 unselects marker 5, while selecting another
        /// marker of group 1 keeps it.
        /// </summary>
        private void changeSelection(SelectionChangedEventArgs e)
        {
            if (e.AddedItems.OfType<MarkerViewModel>().Any())
            {
                var newSelection = e.AddedItems.OfType<MarkerViewModel>().Last();
                if (GetSelectedMarkerVMs().Any())
                {
                    foreach (var markerVM in GetSelectedMarkerVMs().Where(x => x.IsSelected && x.GroupID != newSelection.GroupID))
                    {
                        markerVM.IsSelected = false;
                    }
                }

                if (GetSelectedMarkerGroupVMs().Any())
                {
                    foreach (var markerGroupVM in GetSelectedMarkerGroupVMs())
                    {
                        markerGroupVM.IsSelected = false;
                    }
                }
                newSelection.HighlightOnSurveyCommand.Execute();
            }
            else if (e.AddedItems.OfType<MarkerGroupViewModel>().Any() && GetSelectedMarkerVMs().Any())
            {
                //singly selected group overrides marker selection
                foreach (var markerVM in GetSelectedMarkerVMs())
                {
                    markerVM.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Unselects every group and every marker inside each group.
        /// </summary>
        private void clearSelected()
        {
            if (!MarkerVMsGrouped.Any())
            {
                return;
            }
            foreach (var item in MarkerVMsGrouped)
            {
                item.IsSelected = false;
                foreach (var markerVM in item.MarkerVMs)
                {
                    markerVM.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Passes a freshly constructed MarkerGroupVO to the shared group dialog command.
        /// </summary>
        private void addMarkerGroup()
        {
            ViewCommands.ShowChangeMarkerGroupDialogCommand.Execute(new MarkerGroupVO());
        }

        /// <summary>
        /// Picks where the new marker starts. The last selected group's command comes first;
        /// otherwise the last selected marker's own AddMarkerCommand runs; only with nothing
        /// selected does the general marker dialog run with a null argument.
        /// </summary>
        private void addMarker()
        {
            if (GetSelectedMarkerGroupVMs().Any())
            {
                GetSelectedMarkerGroupVMs().Last().AddMarkerCommand.Execute();
            }
            else if (GetSelectedMarkerVMs().Any())
            {
                GetSelectedMarkerVMs().Last().AddMarkerCommand.Execute();
            }
            else
            {
                ViewCommands.ShowChangeMarkerDialogCommand.Execute(null);
            }
        }

        /// <summary>
        /// Pushes a new undo batch before anything is deleted, so the rebuilds that follow these
        /// deletions fill this batch rather than an earlier one. Selected groups are deleted with
        /// no question asked here. Selected markers are deleted only after one confirmation, worded
        /// for one or several markers by their count.
        /// </summary>
        private void delete()
        {
            _deleted.Add(new DeleteAndRestoreCollection());
            if (GetSelectedMarkerGroupVMs().Any())
            {
                foreach (var group in GetSelectedMarkerGroupVMs())
                {
                    group.DeleteGroupCommand.Execute();
                }
            }

            if (GetSelectedMarkerVMs().Any())
            {
                if (User.Ask(GetSelectedMarkerVMs().Count() > 1 ? Question.DeleteMarkers: Question.DeleteMarker) == ModalMessageBox.Ok)
                {
                    foreach (var markerVM in GetSelectedMarkerVMs())
                    {
                        markerVM.DeleteMarkerCommand.Execute("false");
                    }
                }
            }
        }

        /// <summary>
        /// Restores only the newest batch and removes it, so repeated undo walks back from the
        /// newest deletion to the oldest; with no batch it does nothing.
        /// </summary>
        private void undelete()
        {
            //check first to make sure the deleted entires are available
            if (!_deleted.Any())
            {
                return;
            }

            DeleteAndRestoreCollection entriesToRestore = _deleted.Last();
            entriesToRestore.Restore();
            _deleted.Remove(entriesToRestore);
        }

        /// <summary>
        /// Runs the edit command of every selected group, then of every selected marker, once per
        /// item.
        /// </summary>
        private void edit()
        {
            if (GetSelectedMarkerGroupVMs().Any())
            {
                foreach (var group in GetSelectedMarkerGroupVMs())
                {
                    group.EditGroupCommand.Execute();
                }
            }

            if (GetSelectedMarkerVMs().Any())
            {
                foreach (var markerVM in GetSelectedMarkerVMs())
                {
                    markerVM.EditMarkerCommand.Execute();
                }
            }
        }

        /// <summary>
        /// Passes the import kind as the string argument of the shared import command.
        /// </summary>
        private void importMarkers()
        {
            ViewCommands.ShowImportFileCommand.Execute("Marker");
        }

        /// <summary>
        /// Exports the value objects of the selected groups as one list; with no group selected it
        /// shows a message box instead.
        /// </summary>
        private void exportSelectedGroups()
        {
            if (GetSelectedMarkerGroupVMs().Any())
            {
                ViewCommands.ExportMarkerGroupsCommand.Execute(GetSelectedMarkerGroupVMs().Select(mgvm => mgvm.MarkerGroupVO).ToList());
            }
            else
            {
                MessageBox.Show("No marker set selected");
            }
        }

        /// <summary>
        /// Exports every listed group in display order, selected or not; with an empty list it only
        /// shows a message.
        /// </summary>
        private void exportAllGroups()
        {
            if (MarkerVMsGrouped.Any())
            {
                ViewCommands.ExportMarkerGroupsCommand.Execute(MarkerVMsGrouped.Select(mgvm => mgvm.MarkerGroupVO).ToList());
            }
            else
            {
                MessageBox.Show("No marker sets found");
            }
        }
    }
}
