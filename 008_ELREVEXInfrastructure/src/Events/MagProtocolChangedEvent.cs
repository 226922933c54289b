/*
 * Prism event and payload announcing a magnetometer Protocol change. The new value travels in
 * MagProtocolChangedEventArgs.
 */
using ELREVEX.Infrastructure.Mag;
using Prism.Events;

namespace ELREVEX.Infrastructure.Events
{
    public class MagProtocolChangedEvent : PubSubEvent<MagProtocolChangedEventArgs>
    {
        /// <summary>
        /// This property sits on the event object itself, apart from the payload; Publish hands
        /// subscribers only the args object.
        /// </summary>
        public Protocol Protocol { get; set; }
    }

    /// <summary>
    /// PubSubEvent must have an arg
    /// </summary>
    public class MagProtocolChangedEventArgs
    {
        public MagProtocolChangedEventArgs(Protocol ptcl)
        {
            this.Protocol = ptcl;
        }
        public Protocol Protocol { get; set; }
    }
}
