/*
 * Defines a Prism pub-sub event whose bool payload tells subscribers to show or hide guidelines.
 */
using Prism.Events;

namespace ELREVEX.Views.Events.GuideLine
{
    class GuideLineEvent
    {
    }

    /// <summary>
    /// Show/Hide guidelines
    /// </summary>
    public class GuideLinesVisibilityChangedEvent : PubSubEvent<bool>
    {
    }
}
