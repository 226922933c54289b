/*
 * A Prism event with a plain EventArgs payload for system time changes.
 */
using Prism.Events;
using System;

namespace ELREVEX.Infrastructure.Events
{
    public class SystemTimeChangedEvent : PubSubEvent<EventArgs> { }
}
