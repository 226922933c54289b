using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ELREVEX.Infrastructure.Mag.Legacy.SetFrameSlotNodes
{
    /// <summary>
    /// List of legacy sensors with lookups by type and slot id.
    /// </summary>
    [Serializable]
    [XmlType("SensorList")]
    public class SensorList : List<Sensor>
    {
        public SensorList()
        {
        }

        public SensorList(IEnumerable<Sensor> sensors)
        {
            AddRange(sensors);
        }

        /// <summary>
        /// Adds the sensors whose type and slot id are not listed yet; returns how many were added.
        /// </summary>
        public int AddDistinct(List<Sensor> sensorList)
        {
            var origCount = Count;
            foreach (var sensor in sensorList)
            {
                if (!Contains(sensor.Type, sensor.SlotId))
                    Add(sensor);
            }

            return Count - origCount;
        }

        public bool Has(SensorType type) => this.Any(s => s.Type == type);
        public bool Contains(SensorType type) => this.Any(s => s.Type == type);
        public bool Contains(SensorType sensorType, int slotId) => this.Any(s => s.Type == sensorType && s.SlotId == slotId);
    }
}
