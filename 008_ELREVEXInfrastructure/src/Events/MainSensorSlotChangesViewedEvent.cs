/*
 * A Prism event with a plain EventArgs payload for main sensor slot changes being viewed.
 */
using Prism.Events;
using System;

namespace ELREVEX.Infrastructure.Events
{
    public class MainSensorSlotChangesViewedEvent : PubSubEvent<EventArgs> { }
}
