/*
 * Presents one marker group and its markers as a view model for a WPF tree, and acts as the
 * drag-and-drop target for moving markers between groups. The constructor fills the backing fields
 * from the group value object, the stored visibility map and the marker model, and builds the
 * marker view models sorted by time. Later property change notifications copy the group identity
 * back into the shared value object, and cascade visibility or deletion to the markers. Commands
 * send dialog, export, delete and re-add requests to the host through static command hubs, passing
 * that same value object.
 */
using GongSolutions.Wpf.DragDrop;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace ELREVEX.Views.MarkerList
{
    public class MarkerGroupViewModel : BaseViewModel, IDropTarget
    {      
        //model  
        private IMarker _marker;
        /// <summary>
        /// Supplies the stored per-group visibility map at construction and the survey timeline end
        /// used for new markers.
        /// </summary>
        private IViewSelectionModel _viewSelectionModel;

        //view
        public MarkerGroupVO MarkerGroupVO
        {
            get { return _markerGroupVO; }
        }

        /// <summary>
        /// This instance is replaced by the constructor argument, so the VO passed to the host
        /// commands is the caller's own object, which UpdateVO keeps in sync.
        /// </summary>
        private MarkerGroupVO _markerGroupVO = new MarkerGroupVO();

        public int GroupID
        {
            get => _groupID;
            set => SetValue(ref _groupID, value);
        }

        public string GroupName
        {
            get => _groupName;
            set => SetValue(ref _groupName, value);
        }

        public Color GroupColor
        {
            get => _groupColor;
            set => SetValue(ref _groupColor, value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => SetValue(ref _isVisible, value);
        }

        public bool IsDeleted
        {
            get => _isDeleted;
            set => SetValue(ref _isDeleted, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetValue(ref _isSelected, value);
        }
        public bool IsExpanded
        {
            get => _isExpanded;
            set => SetValue(ref _isExpanded, value);
        }
        public bool CanExpand
        {
            get => _canExpand;
            set => SetValue(ref _canExpand, value);
        }

        public ObservableCollection<MarkerViewModel> MarkerVMs { get; set; } = new ObservableCollection<MarkerViewModel>();

        private int _groupID;
        private string _groupName;
        private Color _groupColor;
        private bool _isVisible;
        private bool _isDeleted;
        private bool _isSelected;
        private bool _isExpanded;
        private bool _canExpand;

        //commands
        public DelegateCommand ChangeGroupVisibilityCommand { get; private set; }
        public DelegateCommand AddNewGroupCommand { get; private set; }
        public DelegateCommand EditGroupCommand { get; private set; }
        public DelegateCommand DeleteGroupCommand { get; private set; }
        public DelegateCommand AddMarkerCommand { get; private set; }
        public DelegateCommand ExportMarkersCommand { get; private set; }
        public DelegateCommand ExpandCommand { get; private set; }

        /// <summary>
        /// Both helpers depend on the three fields assigned above, so they must run after them.
        /// </summary>
        public MarkerGroupViewModel(MarkerGroupVO markerGroupVO, IMarker marker, IViewSelectionModel viewSelectionModel)
        {
            _markerGroupVO = markerGroupVO;
            _marker = marker;
            _viewSelectionModel = viewSelectionModel;
            InitializeVmFields();
            InitializeCommands();
        }

        //Public
        public List<MarkerViewModel> GetSelectedMarkerVMs()
        {
            // Returns a new list, so the caller can change MarkerVMs while iterating the result.
            return MarkerVMs.Where(x => x.IsSelected).ToList();
        }

        public List<MarkerViewModel> GetDeletedMarkerVMs()
        {
            return MarkerVMs.Where(x => x.IsDeleted).ToList();
        }

        /// <summary>
        /// IsDeleted is cleared before the host is told to re-add the group, so the cascade
        /// restores the markers first.
        /// </summary>
        public void UndeleteGroup()
        {
            IsDeleted = false;
            SurveyCommands.AddMarkerGroupCommand.Execute(_markerGroupVO); //Tell host to update Survey Context
        }

        //IDropTarget
        public void DragOver(IDropInfo dropInfo)
        {
            // When a single marker is dragged onto a marker item, the insert adorner and a move
            // effect are shown. When the target is any marker item, the second branch gives the
            // same feedback. Otherwise the drop info is left unchanged and no drop is offered.
            if (dropInfo == null)
                return;

            if (dropInfo.Data is MarkerViewModel && dropInfo.TargetItem is MarkerViewModel)
            {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                dropInfo.Effects = DragDropEffects.Move;
                return;
            }

            List<MarkerViewModel> markers = new List<MarkerViewModel>();

            //get list of dragged markers
            if (dropInfo.Data is List<object>)
            {
                foreach (object obj in dropInfo.Data as List<object>)
                {
                    // Only marker items of a multi-selection are collected; other types are skipped.
                    if (obj is MarkerViewModel markerVM)
                        markers.Add(markerVM);
                }
            }

            //validate insertion
            if (markers != null && dropInfo.TargetItem is MarkerViewModel)
            {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                dropInfo.Effects = DragDropEffects.Move;
                return;
            }            
        }

        public void Drop(IDropInfo dropInfo)
        {
            if (dropInfo == null)
                return;

            // A drop reassigns the dragged markers to the target marker's group; it does not
            // reorder them or move them between MarkerVMs collections here.
            if (dropInfo.TargetItem is MarkerViewModel)
            {
                MarkerViewModel dropTargetMarker = dropInfo.TargetItem as MarkerViewModel;

                //drag single
                if (dropInfo.Data is MarkerViewModel) 
                {
                    MarkerViewModel movedMarker = dropInfo.Data as MarkerViewModel;

                    ChangeMarkerGroup(movedMarker, dropTargetMarker);
                    return;
                }

                //drag multiple
                if (dropInfo.Data is List<object>)
                {
                    foreach (object obj in dropInfo.Data as List<object>)
                    {
                        try
                        {
                            // Items in a multi-selection that are not markers fail the cast and
                            // are skipped, so the remaining markers are still moved.
                            ChangeMarkerGroup((MarkerViewModel)obj, dropTargetMarker);
                        }
                        catch (InvalidCastException)
                        {
                        }
                    }
                }
                return;             
            }
        }

        /// <summary>
        /// Copies the target's group ID, color and name onto the moved marker, then UpdateModel
        /// pushes the new group into the model.
        /// </summary>
        private void ChangeMarkerGroup(MarkerViewModel newGroupMember, MarkerViewModel dropTargetMarker)
        {
            newGroupMember.GroupID = dropTargetMarker.GroupID;
            newGroupMember.GroupColor = dropTargetMarker.GroupColor;
            newGroupMember.GroupName = dropTargetMarker.GroupName;
            newGroupMember.UpdateModel();
        }

        /// <summary>
        /// Writes backing fields directly rather than through the setters, so that no change
        /// notification, visibility command or cascade runs during construction.
        /// </summary>
        private void InitializeVmFields()
        {
            _groupID = _markerGroupVO.ID;
            _groupName = _markerGroupVO.Name;
            _groupColor = _markerGroupVO.Color;
            _isSelected = false;

            // A stored entry counts as visible only when it is Visibility.Visible, so Hidden or
            // Collapsed give false. A group with no entry starts visible.
            if (_viewSelectionModel.MarkerGroupVisibility.TryGetValue(_groupID, out var visibility))            
                _isVisible = visibility == Visibility.Visible;
            else
                _isVisible = true;            

            // For example, group 3 with markers at times 5 and 2 gets view models in the order 2,
            // 5, and CanExpand becomes true; a group with no markers cannot expand.
            _marker.Markers.Where(m => m.GroupID == _groupID).OrderBy(m => m.Time).ToList().
                ForEach(marker => {MarkerVMs.Add(new MarkerViewModel(marker));});
            _canExpand = MarkerVMs.Any();

            _isDeleted = false;
            _isExpanded = false;
        }

        /// <summary>
        /// Every change, including IsSelected or IsExpanded, refreshes the VO's ID, name and color
        /// before the switch handles IsVisible and IsDeleted.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propName = null)
        {
            base.OnPropertyChanged(propName);
            UpdateVO();

            switch (propName)
            {
                case "IsVisible": 
                    // The group's visibility goes to the host as Visible or Hidden, never
                    // Collapsed, before each marker is set to match.
                    NotifyMarkerVisibilityEventArgs e1 = 
                        new NotifyMarkerVisibilityEventArgs(_groupID, _isVisible ?  Visibility.Visible : Visibility.Hidden);                    
                    ViewCommands.SetMarkerGroupVisibilityCommand.Execute(e1);
                    CascadeVisibility();
                    break;
                case "IsDeleted":
                    // Each marker takes the group's deleted flag, whether it became true or false.
                    CascadeDelete();
                    break;
            }
        }
      
        private void UpdateVO()
        {
            _markerGroupVO.ID = GroupID;
            _markerGroupVO.Name = GroupName;
            _markerGroupVO.Color = GroupColor;
        }

        private void CascadeVisibility()
        {
            foreach (MarkerViewModel markerVM in MarkerVMs)
            {
                markerVM.IsVisible = IsVisible;
            }
        }
        private void CascadeDelete()
        {
            foreach (MarkerViewModel markerVM in MarkerVMs)
            {
                markerVM.IsDeleted = IsDeleted;
            }
        }

        private void InitializeCommands()
        {
            ExpandCommand = new DelegateCommand(expand);
            ChangeGroupVisibilityCommand = new DelegateCommand(changeVisibility);
            AddNewGroupCommand = new DelegateCommand(addNewGroup);
            EditGroupCommand = new DelegateCommand(editGroup);
            DeleteGroupCommand = new DelegateCommand(deleteGroup);
            AddMarkerCommand = new DelegateCommand(addMarker);
            ExportMarkersCommand = new DelegateCommand(exportMarkers);
        }
        private void expand()
        {
            IsExpanded = !IsExpanded;
        }
        private void changeVisibility()
        {            
            IsVisible = !IsVisible;
        }
        private void addNewGroup()
        {
            // A fresh VO asks the dialog to create a group; editGroup passes this group's shared
            // VO instead.
            ViewCommands.ShowChangeMarkerGroupDialogCommand.Execute(new MarkerGroupVO());
        }
        private void editGroup()
        {
            ViewCommands.ShowChangeMarkerGroupDialogCommand.Execute(_markerGroupVO);
        }
        private void deleteGroup()
        {
            // The flag is set before the host request so the markers are already marked deleted
            // when the group is removed.
            IsDeleted = true;
            SurveyCommands.DeleteMarkerGroupCommand.Execute(_markerGroupVO);
        }
        private void addMarker()
        {
            // The new marker carries this group's ID, name and color so the dialog opens it in
            // this group.
            MarkerVO markerVO = new MarkerVO();
            markerVO.GroupID = GroupID;
            markerVO.GroupName = GroupName;
            markerVO.GroupColor = GroupColor;

            // Only when the new VO has SnapToPath set does its time start at the end of the survey
            // timeline; otherwise its time is left as created.
            if (markerVO.SnapToPath)
            {
                //initialize new marker VO with the end of the survey timeline
                markerVO.Time = _viewSelectionModel.SurveyTimeline.End;
            }           

            ViewCommands.ShowChangeMarkerDialogCommand.Execute(markerVO);
        }
        private void exportMarkers()
        {
            ViewCommands.ExportMarkerGroupCommand.Execute(_markerGroupVO);

        }
    }
}
