/*
 * Prism pub/sub event whose payload is a GuideLineVO instance.
 */
using Prism.Events;

namespace ELREVEX.Infrastructure.Events
{
    public class GuideLineSelectedEvent : PubSubEvent<VO.GuideLineVO>
    {
    }
}
