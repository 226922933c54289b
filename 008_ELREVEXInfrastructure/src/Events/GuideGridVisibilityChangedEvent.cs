/*
 * Prism event and payload reporting that a guide grid, identified by id, was shown or hidden.
 */
using System;

namespace ELREVEX.Infrastructure.Events
{
    public class GuideGridVisibilityChangedEvent : Prism.Events.PubSubEvent<GuideGridVisibilityChangedEventArgs>
    {
    }

    public class GuideGridVisibilityChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Get-only, so a subscriber cannot alter the id or flag that other subscribers receive.
        /// </summary>
        public int GridId { get; }
        public bool IsVisible { get; }

        public GuideGridVisibilityChangedEventArgs(int gridId, bool isVisible)
        {
            GridId = gridId;
            IsVisible = isVisible;
        }
    }
}
