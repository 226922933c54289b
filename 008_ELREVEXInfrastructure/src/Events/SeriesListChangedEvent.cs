/*
 * A Prism event and payload reporting that the series list changed, carrying the sender.
 */
using Prism.Events;
using ELREVEX.Infrastructure;

namespace ELREVEX.Infrastructure.Events
{
    public class SeriesListChangedEvent : PubSubEvent<SeriesListChangedEventArgs> { }

    public class SeriesListChangedEventArgs
    {
        public SeriesListChangedEventArgs(object sender)
        {
            // Fixed at construction; the private setter keeps it read-only to subscribers.
            Sender = sender;
        }

        public object Sender { get; private set; }
    }
}
