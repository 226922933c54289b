using System;
using System.Linq;
using Prism.Events;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Infrastructure.Events
{
    /// <summary>
    /// Published when magnetometer readings have been added or removed from the current Survey.
    /// Indicates that the Selection bounds may have changed.
    /// </summary>
    public class MagReadingListChangedEvent : PubSubEvent<EventArgs> { }
}
