/*
 * Prism pub/sub event whose payload is a standard PropertyChangedEventArgs.
 */
using Prism.Events;

namespace ELREVEX.Infrastructure.Events
{
    public class AppSettingChangedEvent : PubSubEvent<System.ComponentModel.PropertyChangedEventArgs>
    {

    }
}
