/*
 * Decides whether two Sensor objects stand for the same logical sensor by comparing their type and
 * slot id.
 */
using ELREVEX.Infrastructure.Mag;
using System.Collections.Generic;

namespace ELREVEX.Infrastructure.Comparers
{
    /// <summary>
    /// Used to compare 2 sensors, to see if the represent the same logical sensor
    /// </summary>
    public class SensorEqualityComparer : IEqualityComparer<Sensor>
    {
        public bool Equals(Sensor? a, Sensor? b)
        {
            // Two nulls count as equal; exactly one null counts as unequal.
            if (a == null && b == null)
            {
                return true;
            }
            if (a == null || b == null)
            {
                return false;
            }
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            // Other sensor fields are ignored, so two sensors with the same type and slot match
            // even if their other properties differ.
            if (a.Type == b.Type && a.SlotId == b.SlotId)
            {
                return true;
            }
            return false;
        }

        public int GetHashCode(Sensor sensor)
        {
            // Hashes the same two values that Equals compares, so sensors that are equal always
            // land in the same hash bucket.
            return HashCode.Combine((int)sensor.Type, sensor.SlotId).GetHashCode();
        }
    }
}
