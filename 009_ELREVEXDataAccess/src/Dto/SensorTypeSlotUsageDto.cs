/*
 * Extends SensorTypeSlotUsage with a slot id that is set in the constructor and cannot be changed
 * from outside.
 */
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.DataAccess.Dto
{
	public class SensorTypeSlotUsageDto : SensorTypeSlotUsage
	{
		public SensorTypeSlotUsageDto(int slotId)
		{
			this.SlotId = slotId;
		}
		public int SlotId { get; private set; }
	}
}
