/*
 * Carries the dragged marker control, the pointer position, and whether the drag was cancelled,
 * which defaults to false when omitted.
 */
using System.Windows;

namespace ELREVEX.Views.Shared
{
    public class MarkerDragEventArgs
    {
        public MarkerDragEventArgs(IMarkerControl marker, Point position, bool cancelled = false)
        {
            Marker = marker;
            Position = position;
            Cancelled = cancelled;

        }

        public IMarkerControl Marker { get; set; }
        public Point Position { get; set; }
        public bool Cancelled { get; set; }
    }
}
