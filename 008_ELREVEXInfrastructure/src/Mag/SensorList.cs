/*
 * Holds a node's sensors with queries by type and slot. AddDistinct appends only the sensors that
 * SensorEqualityComparer finds absent and reports how many it added.
 */
using System.Collections.Generic;
using System.Linq;
using ELREVEX.Infrastructure.Comparers;

namespace ELREVEX.Infrastructure.Mag
{
    public class SensorList : List<Sensor>
    {
        public SensorList()
        {
        }

        public SensorList(IEnumerable<Sensor> sensors)
        {
            AddRange(sensors);
        }

        public List<SensorType> Types => this.Select(s => s.Type).ToList();
        public IEnumerable<SensorType> EnabledTypes => this.Where(s => s.IsEnabled).Select(s => s.Type);

        public int AddDistinct(List<Sensor> sensorList)
        {
            var origCount = Count;
            var comparer = new SensorEqualityComparer();

            foreach (var sensor in sensorList)
            {
                if (this.Contains(sensor, comparer))
                    continue;

                // Each added sensor joins the list, so repeats within sensorList are skipped as
                // well.
                Add(sensor);
            }

            // The count added; for example, offering 3 sensors with 1 already present returns 2.
            return Count - origCount;
        }

        public bool Has(SensorType type) => this.Any(s => s.Type == type);
        /// <summary>
        /// This is the same test as Has(SensorType).
        /// </summary>
        public bool Contains(SensorType type) => this.Any(s => s.Type == type);
        /// <summary>
        /// The slot is read through each sensor's Node.
        /// </summary>
        public bool Contains(int slotId) => this.Any(s => s.SlotId == slotId);
        public bool Contains(SensorType sensorType, int slotId) => this.Any(s => s.Type == sensorType && s.SlotId == slotId);

        public bool Contains(Sensor sensor)
        {
            if (sensor is null) return false;

            var comparer = new SensorEqualityComparer();
            return this.Contains(sensor, comparer);
        }

        public bool Contains(IEnumerable<Sensor> sensor, IEqualityComparer<Sensor> comparer) =>
            sensor.All(s => this.Contains(s, comparer));
    }
}
