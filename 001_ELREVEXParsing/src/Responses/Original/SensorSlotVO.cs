/*
 * Pairs a sensor slot number with a SensorType; the debugger shows it as slot-type.
 */
using System.Diagnostics;
using ELREVEX.Infrastructure.Mag;


namespace ELREVEX.Parsing.Responses.Original
{
    [DebuggerDisplay(@"{SlotId}-{Type}")]
    public class SensorSlotVO
    {
        #region Properties

        public SensorType Type { get; set; }
        public int SlotId { get; set; }

        #endregion

        #region Constructors
        public SensorSlotVO()
        {
        }

        /// <summary>
        /// A call with no arguments binds to the parameterless constructor, so Type keeps its enum
        /// default, not Defaults.Type.
        /// </summary>
        public SensorSlotVO(int slotId = 0, SensorType type = Defaults.Type)
        {
            SlotId = slotId;
            Type = type;
        }
        #endregion
    }
}
