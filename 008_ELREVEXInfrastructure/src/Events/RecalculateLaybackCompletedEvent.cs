/*
 * Prism pub/sub event with no payload; subscribers receive only the notification.
 */
using Prism.Events;

namespace ELREVEX.Infrastructure.Events
{
    public class RecalculateLaybackCompletedEvent : PubSubEvent { }
}
