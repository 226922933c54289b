/*
 * A payload-free Prism event signalling a change in the node list.
 */
using Prism.Events;
using ELREVEX.Infrastructure;

namespace ELREVEX.Infrastructure.Events.MagArray
{
    public class NodeListChangedEvent : PubSubEvent {}
}
