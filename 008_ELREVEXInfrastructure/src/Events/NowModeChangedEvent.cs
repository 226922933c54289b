/*
 * Prism event and payload carrying an untyped scope and sender. Subscribers must cast them, and
 * either may be null.
 */
using Prism.Events;

namespace ELREVEX.Infrastructure.Events
{
    public class NowModeChangedEvent : PubSubEvent<NowModeChangedEventArgs>
    {
    }

    public class NowModeChangedEventArgs
    {
        public NowModeChangedEventArgs(object scope, object sender)
        {
            Scope = scope;
            Sender = sender;
        }

        public object Scope;
        public object Sender;
    }
}
