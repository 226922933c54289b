/*
 * A Prism event whose payload is a nullable UTM zone number.
 */
using Prism.Events;

namespace ELREVEX.Infrastructure.Events
{
    public class UtmZoneChangedEvent : PubSubEvent<int?> { }
}
