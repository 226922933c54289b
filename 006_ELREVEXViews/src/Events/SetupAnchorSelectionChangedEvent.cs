/*
 * Defines a Prism event for a change of the selected setup anchor; its payload holds the publisher
 * plus the anchors before and after the change.
 */
using ELREVEX.Views.Setup;
using Prism.Events;

namespace ELREVEX.Views.Events;

public class SetupAnchorSelectionChangedEvent : PubSubEvent<SetupAnchorSelectionChangedEventArgs> { }

public class SetupAnchorSelectionChangedEventArgs
{
    /// <summary>
    /// The previous anchor comes before the next one, so swapping the arguments reverses the
    /// reported transition.
    /// </summary>
    public SetupAnchorSelectionChangedEventArgs(object sender, SetupAnchor prev, SetupAnchor next)
    {
        Sender = sender;
        Previous = prev;
        Next = next;
    }

    public object Sender { get; set; }

    public SetupAnchor Previous { get; set; }

    public SetupAnchor Next { get; set; }
}
