/*
 * Prism event and payload telling subscribers which WPF Visibility (Visible, Hidden or Collapsed)
 * to apply to the marker group with the given id.
 */
using System.Windows;

namespace ELREVEX.Infrastructure.Events
{
    public class NotifyMarkerVisibilityEvent : Prism.Events.PubSubEvent<NotifyMarkerVisibilityEventArgs>
    {

    }

    public class NotifyMarkerVisibilityEventArgs
    {
        public NotifyMarkerVisibilityEventArgs(int markerGroupID, Visibility visibility)
        {
            MarkerGroupID = markerGroupID;
            Visibility = visibility;
        }

        public int MarkerGroupID { get; set; }
        public Visibility Visibility { get; set; }
    }

}
