/*
 * Prism pub/sub event carrying a bare int as its payload.
 */
using Prism.Events;

namespace ELREVEX.Infrastructure.Events
{
    public class GuideLineLoadedEvent : PubSubEvent<int>
    {

    }
}
