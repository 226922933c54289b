/*
 * A Prism event and payload reporting a node's new identify state.
 */
using Prism.Events;

namespace ELREVEX.Infrastructure.Events.MagArray
{
    public class NodeIdentifyChangedEvent : PubSubEvent<NodeIdentifyChangedEventArgs> { }

    public class NodeIdentifyChangedEventArgs
    {
        public string NodeId { get; set; }

        /// <summary>
        /// The state after the change, paired with the NodeId it applies to.
        /// </summary>
        public bool IdentifyState { get; set; }

        public NodeIdentifyChangedEventArgs(string nodeId, bool identifyState)
        {
            NodeId = nodeId;
            IdentifyState = identifyState;
        }
    }
}
