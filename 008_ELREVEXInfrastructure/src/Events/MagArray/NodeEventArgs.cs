/*
 * A payload holding a node id, with a readable ToString.
 */
using Prism.Events;

namespace ELREVEX.Infrastructure.Events.MagArray
{
    public class NodeEventArgs
    {
        public NodeEventArgs(string nodeId)
        {
            NodeId = nodeId;
        }

        public string NodeId { get; set; }

        public override string ToString()
        {
            // For a NodeId of "7", this yields "Node: 7".
            return "Node: " + NodeId;
        }
    }
}
