/*
 * A payload-free Prism event signalling that the master node was cleared.
 */
using Prism.Events;

namespace ELREVEX.Infrastructure.Events.MagArray
{
    public class MasterNodeClearedEvent : PubSubEvent { }
}
