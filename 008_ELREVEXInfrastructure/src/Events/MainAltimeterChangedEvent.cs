/*
 * A Prism event for main altimeter changes, with a PropertyChangedEventArgs payload.
 */
using System.ComponentModel;
using Prism.Events;

namespace ELREVEX.Infrastructure.Events
{
    public class MainAltimeterChangedEvent : PubSubEvent<PropertyChangedEventArgs> { }
}
