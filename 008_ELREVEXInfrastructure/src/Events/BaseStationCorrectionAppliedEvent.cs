using Prism.Events;
using System;

namespace ELREVEX.Infrastructure.Events
{
    /// <summary>
    /// Can't use pubsub without an event arg.  Does nothing besides let pubsub work.
    /// </summary>
    public class BaseStationCorrectionAppliedEvent : PubSubEvent<EventArgs> { }
}
