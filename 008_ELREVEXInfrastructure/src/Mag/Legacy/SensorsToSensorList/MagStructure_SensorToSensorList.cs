namespace ELREVEX.Infrastructure.Mag.Legacy.SensorsToSensorList
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// Converts a structure that lists its sensors as old sensor kinds (&lt;Sensors&gt;) into one with a
    /// &lt;SensorList&gt; of sensors, each with a type and a position, in place of the old list.
    /// </summary>
    public static class MagStructure_SensorToSensorList
    {
        /// <summary>
        /// Structures that already have a SensorList, or have no Sensors, come back unchanged.
        /// Altimeter and pressure sensors are placed with the first magnetometer, the "2" kinds with
        /// the second, so every sensor shares a position with a magnetometer.
        /// </summary>
        public static XElement AddSensorList(XElement xmlStructure)
        {
            if (xmlStructure.Element("SensorList") != null)
                return xmlStructure;

            var sensors = xmlStructure.Element("Sensors");
            if (sensors == null)
                return xmlStructure;

            var oldTypes = new List<OldSensorType>();
            foreach (var item in sensors.Elements())
            {
                if (System.Enum.TryParse(ToMemberName(item.Value.Trim()), out OldSensorType oldType))
                    oldTypes.Add(oldType);
            }

            var magPositions = oldTypes.Select(MagPosition).Where(p => p != null).Select(p => p.Value).ToList();
            var firstPosition = magPositions.Count > 0 ? magPositions[0] : SensorPosition.Default;
            var secondPosition = magPositions.Count > 1 ? magPositions[1] : firstPosition;

            var sensorList = new XElement("SensorList");
            foreach (var oldType in oldTypes)
            {
                var position = MagPosition(oldType);
                var type = SensorType.Mag;
                if (position == null)
                {
                    switch (oldType)
                    {
                        case OldSensorType.Altimeter: type = SensorType.Altimeter; position = firstPosition; break;
                        case OldSensorType.Altimeter2: type = SensorType.Altimeter; position = secondPosition; break;
                        case OldSensorType.Pressure: type = SensorType.Pressure; position = firstPosition; break;
                        case OldSensorType.Pressure2: type = SensorType.Pressure; position = secondPosition; break;
                        case OldSensorType.Tilt: type = SensorType.Tilt; position = firstPosition; break;
                        case OldSensorType.GPS: type = SensorType.GPS; position = firstPosition; break;
                        case OldSensorType.Imu: type = SensorType.Imu; position = firstPosition; break;
                        case OldSensorType.FluxGateMag: type = SensorType.FluxGateMag; position = firstPosition; break;
                    }
                }

                sensorList.Add(new XElement("Sensor",
                    new XElement("Type", type.ToString()),
                    new XElement("Position", position.ToString()),
                    new XElement("SlotId", (int)position)));
            }

            // The old kinds are not sensor types any more, so the list they stood in is replaced.
            sensors.Remove();
            xmlStructure.Add(sensorList);
            return xmlStructure;
        }

        /// <summary>The position of a magnetometer kind; null for the other kinds.</summary>
        private static SensorPosition? MagPosition(OldSensorType oldType)
        {
            switch (oldType)
            {
                case OldSensorType.Single: return SensorPosition.Default;
                case OldSensorType.Fore: return SensorPosition.Fore;
                case OldSensorType.Vertical: return SensorPosition.Vertical;
                case OldSensorType.Starboard: return SensorPosition.Starboard;
                case OldSensorType.Port: return SensorPosition.Port;
                case OldSensorType.Aft: return SensorPosition.Aft;
                case OldSensorType.Bottom: return SensorPosition.Bottom;
                case OldSensorType.Top: return SensorPosition.Top;
                case OldSensorType.One: return SensorPosition.A;
                case OldSensorType.Two: return SensorPosition.B;
                case OldSensorType.Three: return SensorPosition.C;
                case OldSensorType.Four: return SensorPosition.D;
                default: return null;
            }
        }

        /// <summary>Mag1 to Mag4 are the XML names of One to Four.</summary>
        private static string ToMemberName(string xmlName)
        {
            switch (xmlName)
            {
                case "Mag1": return nameof(OldSensorType.One);
                case "Mag2": return nameof(OldSensorType.Two);
                case "Mag3": return nameof(OldSensorType.Three);
                case "Mag4": return nameof(OldSensorType.Four);
                default: return xmlName;
            }
        }
    }
}
