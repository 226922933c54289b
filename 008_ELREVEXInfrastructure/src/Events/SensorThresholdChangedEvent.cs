/*
 * A Prism event carrying ThresholdChangedEventArgs when a sensor threshold changes.
 */
using Prism.Events;

namespace ELREVEX.Infrastructure.Events
{
    public class SensorThresholdChangedEvent : PubSubEvent<ThresholdChangedEventArgs> { }
}
