/*
 * Pairs a sensor type with the slot it uses; there is no behaviour.
 */
using System.Diagnostics;

namespace ELREVEX.Infrastructure.Mag
{
    [DebuggerDisplay("{Slot.Name} {SensorType}")]
    public class SensorTypeSlotUsage
    {
        public SensorType SensorType { get; set; }
        public Slot Slot { get; set; }
    }
}
