/*
 * Converts between a set of sensor types and a one-byte bit mask, and between that byte and its
 * two-digit hex text. GetSensorFlag packs the types with GetSensorByte and renders the byte as
 * hex. GetSensorTypes reverses this, parsing the hex first when given a string.
 * SensorType.Pressure maps to the Depth bit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ELREVEX.Infrastructure.Mag
{
    public static class MagArraySensorFlag
    {
        /// <summary>
        /// The four values are distinct powers of two, so any combination ORs into one byte without
        /// overlap.
        /// </summary>
        public static byte Mag = 1;
        public static byte Depth = 2;
        public static byte Altimeter = 4;
        public static byte Tilt = 8;

        public static string GetSensorFlag(List<SensorType> sensorTypes)
        {
            var sensorByte = GetSensorByte(sensorTypes);
            // A single byte becomes two uppercase hex digits; for example, Mag plus Tilt gives 1 |
            // 8 = 9, which renders as "09".
            return Convert.ToHexString(new[] {sensorByte});
        }

        public static byte GetSensorByte(IEnumerable<SensorType> sensorTypes)
        {
            byte sensorFlag = 0;

            // Types outside the four cases, such as None, add nothing. A repeated type sets the
            // same bit again. Empty input returns 0.
            foreach (var sensor in sensorTypes)
            {
                switch (sensor)
                {
                    case SensorType.Altimeter:
                        sensorFlag |= Altimeter;
                        break;
                    case SensorType.Pressure:
                        sensorFlag |= Depth;
                        break;
                    case SensorType.Tilt:
                        sensorFlag |= Tilt;
                        break;
                    case SensorType.Mag:
                        sensorFlag |= Mag;
                        break;
                }
            }

            return sensorFlag;
        }

        /// <summary>
        /// byte.Parse throws when the text is not hex or is above FF.
        /// </summary>
        public static List<SensorType> GetSensorTypes(string hexFlag) => GetSensorTypes(byte.Parse(hexFlag, NumberStyles.HexNumber));

        /// <summary>
        /// Output order is always Mag, Pressure, Altimeter, Tilt, whatever the input order. For
        /// example, 0x0D (1 + 4 + 8) yields Mag, Altimeter, Tilt. Bits above 8 are ignored.
        /// </summary>
        public static List<SensorType> GetSensorTypes(byte flags)
        {
            var sensorTypes = new List<SensorType>();

            if ((flags & Mag) > 0)
                sensorTypes.Add(SensorType.Mag);
            if ((flags & Depth) > 0)
                sensorTypes.Add(SensorType.Pressure);
            if ((flags & Altimeter) > 0)
                sensorTypes.Add(SensorType.Altimeter);
            if ((flags & Tilt) > 0)
                sensorTypes.Add(SensorType.Tilt);
            
            return sensorTypes;
        }
    }
}
