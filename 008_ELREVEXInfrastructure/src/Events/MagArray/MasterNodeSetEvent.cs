/*
 * A payload-free Prism event signalling that a master node was set.
 */
using Prism.Events;

namespace ELREVEX.Infrastructure.Events.MagArray
{
    public class MasterNodeSetEvent : PubSubEvent{}
}
