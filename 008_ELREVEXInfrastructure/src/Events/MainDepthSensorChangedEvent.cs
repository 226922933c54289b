/*
 * A Prism event for main depth sensor changes, with a PropertyChangedEventArgs payload.
 */
using System.ComponentModel;
using Prism.Events;

namespace ELREVEX.Infrastructure.Events
{
    public class MainDepthSensorChangedEvent : PubSubEvent<PropertyChangedEventArgs> { }
}
