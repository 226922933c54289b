/*
 * A Prism event and payload for a series selection, carrying the sender, a scope object and a
 * corrected-changed flag.
 */
using Prism.Events;

namespace ELREVEX.Infrastructure.Events
{
    public class SeriesSelectionEvent : PubSubEvent<SeriesSelectionEventArgs> { }

    public class SeriesSelectionEventArgs
    {
        public SeriesSelectionEventArgs(object sender, object scope)
        {
            Sender = sender;
            // Both are stored as plain objects, so subscribers must cast them to the types they
            // expect.
            Scope = scope;
        }

        public object Sender { get; private set; }

        public object Scope { get; private set; }

        /// <summary>
        /// The only settable member, so the publisher can mark it after construction.
        /// </summary>
        public bool IsCorrectedChanged { get; set; }
    }
}
