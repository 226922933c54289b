/*
 * Prism pub/sub event that carries no payload.
 */
using Prism.Events;

namespace ELREVEX.Views.Settings
{
    public class BindableSettingChangedEvent : PubSubEvent { }
}
