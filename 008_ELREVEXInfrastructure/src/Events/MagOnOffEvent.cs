/*
 * Prism event whose payload wraps a single IsOn flag given at construction.
 */
using Prism.Events;

namespace ELREVEX.Infrastructure.Events
{
    public class MagOnOffEvent : PubSubEvent<MagOnOffState>
    {

    }

    public class MagOnOffState
    {
        public MagOnOffState(bool isOn) { IsOn = isOn; }
        public bool IsOn { get; set; }
    }
}
