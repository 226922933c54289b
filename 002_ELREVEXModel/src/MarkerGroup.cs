/*
 * Keeps marker groups consistent across three places: persistent storage, the in-memory group list
 * on the marker model, and subscribers to MarkerGroupDataEvent. The constructor wires the add,
 * update and delete survey commands to this class, so UI commands arrive here. Each change updates
 * storage and the in-memory list, then publishes an event tagged Add, Edit or Delete. Listeners
 * such as the payload controller react to that event.
 */
using ELREVEX.DataAccess;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Dialogs;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.VO;
using Prism.Events;
using System.Linq;
using System.Windows;

namespace ELREVEX.Model
{
    public class MarkerGroup : IMarkerGroup
    {
        protected IEventAggregator EventAggregator;
        protected IMarker Marker;
        protected IMarkerStorage MarkerStorage;
        public Visibility Visibility;

        public MarkerGroup(IEventAggregator eventor, IMarker marker, IMarkerStorage storage)
        {
            this.Marker = marker;
            EventAggregator = eventor;
            MarkerStorage = storage;
            RegisterMarkerGroupCommands();
        }


        public MarkerGroupVO GetByID(int id)
        {
            return MarkerStorage.ReadMarkerGroupVO(id);
        }

        public MarkerGroupVO AddMarkerGroup(MarkerGroupVO markerGroupVO)
        {
            // The group is passed by ref, so storage can replace or fill in the object (for
            // example its ID) before it is listed, published and returned.
            MarkerStorage.CreateMarkerGroup(ref markerGroupVO);
            Marker.MarkerGroups.Add(markerGroupVO);
            EventAggregator.GetEvent<MarkerGroupDataEvent>().Publish(new MarkerGroupDataEventArgs(markerGroupVO, MarkerGroupDataAction.Add));
            return markerGroupVO;
        }
        public void EditMarkerGroup(MarkerGroupVO markerGroup)
        {
            // Only the in-memory copy with a matching ID is changed, and markers in that group
            // take the new colour. Storage is updated and the event is published even when no
            // group in the list matches.
            var existingGroup = Marker.MarkerGroups.FirstOrDefault(mg => mg.ID == markerGroup.ID);
            if(existingGroup != null)
            {
                existingGroup.Name = markerGroup.Name;
                existingGroup.Color = markerGroup.Color;
                foreach (var existingMarker in Marker.Markers.Where(m => m.GroupID == markerGroup.ID))
                {
                    existingMarker.GroupColor = markerGroup.Color;
                }
            }

            MarkerStorage.UpdateMarkerGroup(markerGroup);
            EventAggregator.GetEvent<MarkerGroupDataEvent>().Publish(new MarkerGroupDataEventArgs(markerGroup, MarkerGroupDataAction.Edit));
        }

        public void DeleteMarkerGroup(MarkerGroupVO markerGroup)
        {
            // A group with ID 1, or one not marked user-editable, is refused with a message and
            // nothing is changed.
            if (markerGroup.ID == 1 || !markerGroup.IsUserEditable)
            {
                User.ShowMessageBox("BOB needs this marker set. It cannot be deleted.", "Locked Marker Set");
                return;
            }
            bool? deleteQuestionAnswer = User.Ask(new Question()
            {
                Title = "Delete Marker Group",
                UserPrompt = "Deleting a Marker Group cannot be undone. \r\nContinue?"
            });

            // Only an Ok answer continues; a null or any other answer cancels without touching
            // markers, the list or storage.
            if (deleteQuestionAnswer != ModalMessageBox.Ok)
                return;
            // The group's markers are removed first, then the group leaves the list and storage,
            // and the Delete event is published last.
            Marker.DeleteMarkersInGroup(markerGroup.ID);

            Marker.MarkerGroups.Remove(markerGroup);

            MarkerStorage.DeleteMarkerGroup(markerGroup);
            EventAggregator.GetEvent<MarkerGroupDataEvent>().Publish(new MarkerGroupDataEventArgs(markerGroup, MarkerGroupDataAction.Delete));
        }

        public MarkerGroupVO GetDefaultMarkerGroup()
        {
            // The lookup is by exact name in storage, not in the in-memory list. When no match
            // exists, a blue group with that name is created through AddMarkerGroup.
            MarkerGroupVO userMarkers = MarkerStorage.ReadMarkerGroupVOs().FirstOrDefault(x => x.Name == "User Markers");

            if (userMarkers != null)
                return userMarkers;

            userMarkers = new()
            {
                Name = "User Markers",
                Color = System.Windows.Media.Colors.Blue
            };
            // The group is created in storage, added to Marker.MarkerGroups and published.
            userMarkers = AddMarkerGroup(userMarkers);

            return userMarkers;
        }

        public void RegisterMarkerGroupCommands()
        {
            SurveyCommands.AddMarkerGroupCommand.RegisterCommand(new Prism.Commands.DelegateCommand<MarkerGroupVO>(AddMarkerGroupVO));
            SurveyCommands.UpdateMarkerGroupCommand.RegisterCommand(new Prism.Commands.DelegateCommand<MarkerGroupVO>(EditMarkerGroup));
            SurveyCommands.DeleteMarkerGroupCommand.RegisterCommand(new Prism.Commands.DelegateCommand<MarkerGroupVO>(DeleteMarkerGroup));
        }

        /// <summary>
        /// DelegateCommand needs a void handler, so this wrapper drops the value that
        /// AddMarkerGroup returns.
        /// </summary>
        private void AddMarkerGroupVO(MarkerGroupVO markerGroupVO)
        {
            AddMarkerGroup(markerGroupVO);
        }
    }
}
