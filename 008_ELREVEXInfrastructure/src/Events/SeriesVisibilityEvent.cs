/*
 * A Prism event and payload for a series visibility change, carrying the sender.
 */
using Prism.Events;
using ELREVEX.Infrastructure;

namespace ELREVEX.Infrastructure.Events
{
    public class SeriesVisibilityEvent : PubSubEvent<SeriesVisibilityEventArgs> { }

    public class SeriesVisibilityEventArgs
    {
        public SeriesVisibilityEventArgs(object sender)
        {
            // Stored once; the private setter keeps it fixed for subscribers.
            Sender = sender;
        }

        public object Sender { get; private set; }
    }
}
