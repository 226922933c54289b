/*
 * Turns one MagReadingVO sample into a single text line in one of several serial layouts: two
 * SeaQuest variants, a SeaQuest gradiometer line, a SeaSpy line, and three Synapse layouts chosen
 * by format id. The SeaQuest, gradiometer and SeaSpy formatters pick sensors by list position and
 * return an empty string when there are too few sensors or no usable magnetometer field. Their
 * pitch, roll, heading and flag characters come from Random, not from the reading. The Synapse
 * formatters walk a node snapshot and compare each node and sensor with a live node list to choose
 * between real values and dash placeholders. They then close with '*' and a hex XOR checksum from
 * CalcChecksum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.VO;
using System.Text;


namespace ELREVEX.Infrastructure.ExtensionMethods
{
    public static class MagReadingExtensions
    {
        #region SeaQuest V1
        //       *23.031/17:51:18.3 V[000052.055 230 1800 G]
        //                          P[000052.056 231 1801  r]
        //                          S[000052.057 232 1802 G]
        //                          R[000052.058 233 1803  r] 
        //                          A[0942.6m 111] D+0200.1 p-00.3 r+01.6 h037.9

        public static string FormatAsSeaQuestReading(this MagReadingVO deviceReading)
        {
            // The timestamp is written before the sensor-count check, but any early return
            // discards the builder, so a rejected reading always yields an empty string.
            var sb = new StringBuilder();
            sb.Append("*");
            // Two-digit year, three-digit day of year, then time to tenths; day 31 at 17:51:18.3
            // prints as "yy.031/17:51:18.3" with the year digits in front.
            sb.AppendFormat("{0:yy}.{1:000}/{0:HH:mm:ss.f}", deviceReading.ReadingTime, deviceReading.ReadingTime.DayOfYear);

            // Four magnetometers are required because the V, P, S and R blocks read indexes 0 to 3
            // directly; fewer would make the indexers throw.
            if (deviceReading.Mags.Count < 4 || deviceReading.DepthSensors.Count < 1 || deviceReading.Altimeters.Count < 1)
                return string.Empty;

            var magData = deviceReading.Mags.FirstOrDefault();
            var depthData = deviceReading.DepthSensors.FirstOrDefault();
            var altimeterData = deviceReading.Altimeters.FirstOrDefault();

            // Only the first magnetometer is checked for NaN; the other three blocks print
            // whatever field they hold.
            if (magData == null || magData.Field.IsNaN())
                return string.Empty;

            sb.Append(" V[");
            AppendSeaQuestMagValues(sb, magData);

            // A null entry at index 1, 2 or 3 reuses the previous block's sensor, so a gap repeats
            // the earlier values instead of failing.
            magData = deviceReading.Mags[1] ?? magData;
            sb.Append(" P[");
            AppendSeaQuestMagValues(sb, magData);

            sb.Append(" S[");

            magData = deviceReading.Mags[2] ?? magData;
            AppendSeaQuestMagValues(sb, magData);

            sb.Append(" R[");
            magData = deviceReading.Mags[3] ?? magData;
            AppendSeaQuestMagValues(sb, magData);


            // The 'm' in the format is literal text, so altitude 942.6 and signal 111 give "
            // A[0942.6m 111]".
            sb.AppendFormat(" A[{0:0000.0m} {1:000}]", altimeterData?.Altitude, altimeterData?.SignalStrength);
            // The section-separated format prints an explicit sign: depth 200.1 gives "D+0200.1"
            // and -3.2 gives "D-0003.2".
            sb.AppendFormat(" D{0:+0000.0;-0000.0}", depthData?.Depth);
            // Pitch and roll are random values in the range -2.5 to +2.5, and heading is random
            // from 0 to 2; none of them come from deviceReading.
            sb.AppendFormat(" p{0:+00.0;-00.0}", (new Random().NextDouble() - 0.5) * 5);
            sb.AppendFormat(" r{0:+00.0;-00.0}", (new Random().NextDouble() - 0.5) * 5);
            sb.AppendFormat(" h{0:000.0}", new Random().NextDouble() * 2);
            sb.AppendLine();

            return sb.ToString();
        }
        #endregion

        #region SeaQuest V2
        // *662.274/11:50:06.6 G[ 296] A[+0325.44  13  002.5  33 ] K[ 07.7 177] T[ +20.3C +19.9C DPT 0327.3 -00.5 -01.5 224.6] 
        //  V[000052.643 234 1801  r]
        //  P[000052.644 235 1802  r] 
        //  S[000052.645 236 1803  r] 
        //  R[000052.646 237 1804  r] 
        //  A[0929.8m 113  002.5    33] D+0195.1 p+02.27 r-004.15 h037.79

        public static string FormatAsSeaQuest2Reading(this MagReadingVO deviceReading)
        {
            // Same checks and V/P/S/R blocks as FormatAsSeaQuestReading; only the altimeter block
            // and the precision of the attitude fields differ.
            var sb = new StringBuilder();
            sb.Append("*");
            sb.AppendFormat("{0:yy}.{1:000}/{0:HH:mm:ss.f}", deviceReading.ReadingTime, deviceReading.ReadingTime.DayOfYear);

            if (deviceReading.Mags.Count < 4 || deviceReading.DepthSensors.Count < 1 || deviceReading.Altimeters.Count < 1)
                return string.Empty;

            var magData = deviceReading.Mags.FirstOrDefault();
            var depthData = deviceReading.DepthSensors.FirstOrDefault();
            var altimeterData = deviceReading.Altimeters.FirstOrDefault();

            if (magData == null || magData.Field.IsNaN())
                return string.Empty;

            sb.Append(" V[");
            AppendSeaQuestMagValues(sb, magData);

            magData = deviceReading.Mags[1] ?? magData;
            sb.Append(" P[");
            AppendSeaQuestMagValues(sb, magData);

            sb.Append(" S[");
            magData = deviceReading.Mags[2] ?? magData;
            AppendSeaQuestMagValues(sb, magData);

            sb.Append(" R[");
            magData = deviceReading.Mags[3] ?? magData;
            AppendSeaQuestMagValues(sb, magData);

            // The text after the signal strength is fixed and does not come from the altimeter.
            sb.AppendFormat(" A[{0:0000.0m} {1:000}  02.5 33]", altimeterData?.Altitude, altimeterData?.SignalStrength);
            sb.AppendFormat(" D{0:+0000.0;-0000.0}", depthData?.Depth);
            // Two decimals here and a three-digit integer part for roll, so a random -1.234 prints
            // as "r-001.23".
            sb.AppendFormat(" p{0:+00.00;-00.00}", (new Random().NextDouble() - 0.5) * 5);         // pitch
            sb.AppendFormat(" r{0:+000.00;-000.00}", (new Random().NextDouble() - 0.5) * 5);
            sb.AppendFormat(" h{0:000.00}", new Random().NextDouble() * 2);
            sb.AppendLine();

            return sb.ToString();
        }


        /// <summary>
        /// Writes one bracketed magnetometer block and closes it with ']'; the caller writes the
        /// opening label and '['. Field 52.055, signal 230 and time span 1800 give "000052.055 230
        /// 1800 " plus the flag and "]".
        /// </summary>
        private static void AppendSeaQuestMagValues(StringBuilder outputString, MagSensorReadingVO magSensorReadingVo)
        {
            outputString.AppendFormat("{0:000000.000}", magSensorReadingVo.Field);                // "000052.055"
            outputString.AppendFormat(" {0:000}", magSensorReadingVo.SignalStrength);             // 230"
            outputString.AppendFormat(" {0:0000}", magSensorReadingVo.MeasurementTimeSpan);       // "1800"
            // The gradient flag ignores the sensor and is chosen at random by
            // GetGradientCondition.
            outputString.AppendFormat(" {0}", GetGradientCondition());
            outputString.Append("]");
        }

        private static string GetGradientCondition()
        {
            // Next(10) returns 0 to 9, so "G" appears about one time in ten; otherwise a single
            // space keeps the block width fixed.
            return new Random().Next(10) < 1 ? "G" : " ";
        }

        #endregion

        #region SeaQuest Gradiometer
        //               Primary                     Reference       Flags from  
        //0 22.456/16:44:26.1 F[000052.059 203  2134 +0855.0 001.73]  R[000052.057 204  2131 +0855.5 001.81]        -0.002
        //*Lat  22.456° N *Lon  83.987° W *Prim  52.059 nT *Ref  52.057 nT *Calculated Grad  0.002 nT/M  13.30 Sec trv * UNIT A1
        //
        //Example: 21.953/17:49:52.5 F[000052.207 100 5587  r +0060.8 001.20]  R[000052.204 098 5585       +0059.4 001.29]        +0.003
        //*Lat  22.422° N *Lon  84.289° W *Prim  52.207 nT *Ref  52.204 nT *Calculated Grad  0.003 nT/M  12.20 Sec trv * UNIT A1
        //
        public static string FormatAsGradReading(this MagReadingVO deviceReading)
        {
            // Builds one line with a primary block F[...] from index 0, a reference block R[...]
            // from index 1, and their difference. Unlike the other formatters it adds no line
            // break.
            var sb = new StringBuilder();
            sb.Append("*");
            sb.AppendFormat("{0:yy}.{1:000}/{0:HH:mm:ss.f}", deviceReading.ReadingTime, deviceReading.ReadingTime.DayOfYear);

            // At least two magnetometers, depth sensors and altimeters are required because index
            // 1 of each list is read for the reference block.
            if (deviceReading.Mags.Count < 2 || deviceReading.DepthSensors.Count < 2 || deviceReading.Altimeters.Count < 2)
                return string.Empty;

            var magData = deviceReading.Mags.FirstOrDefault();
            var depthData = deviceReading.DepthSensors.FirstOrDefault();
            var altimeterData = deviceReading.Altimeters.FirstOrDefault();

            if (magData == null || magData.Field.IsNaN())
                return string.Empty;

            // Primary
            var primaryField = magData.Field;
            sb.Append(" F[");
            sb.AppendFormat("{0:000000.000}", magData.Field);
            sb.AppendFormat(" {0:000}", magData.SignalStrength);
            sb.AppendFormat(" {0:0000}", magData.MeasurementTimeSpan);
            // Depth and altitude come from the same list position as the magnetometer, so the
            // primary block pairs sensors at index 0 and the reference block pairs those at index
            // 1.
            sb.AppendFormat(" {0:+0000.0;-0000.0}", depthData?.Depth);
            // The block closes after the flags, so each block carries a single ']'.
            sb.AppendFormat(" {0:000.00}", altimeterData?.Altitude);
            // GetFlags always returns exactly three characters, so the block keeps its width
            // whether or not a flag is set.
            sb.AppendFormat(" {0}", GetFlags());
            sb.Append("]");

            // Reference
            magData = deviceReading.Mags[1] ?? magData;
            // A null reference depth or altimeter entry falls back to the primary one, just as the
            // magnetometer does.
            depthData = deviceReading.DepthSensors[1] ?? depthData;
            altimeterData = deviceReading.Altimeters[1] ?? altimeterData;

            var referenceField = magData.Field;
            sb.Append(" R[");
            sb.AppendFormat("{0:000000.000}", magData.Field);
            sb.AppendFormat(" {0:000}", magData.SignalStrength);
            sb.AppendFormat(" {0:0000}", magData.MeasurementTimeSpan);
            sb.AppendFormat(" {0:+0000.0;-0000.0}", depthData?.Depth);
            sb.AppendFormat(" {0:000.00}", altimeterData?.Altitude);
            sb.AppendFormat(" {0}", GetFlags());
            sb.Append("]");

            // Calculated
            var gradValue = primaryField - referenceField;
            // Primary minus reference: 52.059 and 52.057 give "+00000.002". If the reference entry
            // was null and fell back to the primary, the result is zero.
            sb.AppendFormat(" {0:+00000.000;-00000.000}", gradValue);

            return sb.ToString();
        }
        #endregion

        #region SeaSpy
        //*21.177/16:31:52.6 F: V AUT CM1 : 0-2 1.875nT S:059 D: 80.9m A:+696.7m L0 0212ms Q:39   
        //                                     v-avg|aut cm1|   
        //*21.141/17:12:33.7 F:000052.733 S:059 D:+1936.8m A:+002.7m L0 0212ms Q:39 WP(w Field) 59,  1936.7
        public static string FormatAsSeaSpyReading(this MagReadingVO deviceReading)
        {
            // Needs only one sensor of each kind, but then skips NaN entries and uses the first
            // valid one, so a NaN first sensor does not reject the line.
            if (deviceReading.Mags.Count < 1 || deviceReading.DepthSensors.Count < 1 || deviceReading.Altimeters.Count < 1)
                return string.Empty;

            // Only a missing valid magnetometer returns empty. If no depth or altitude is valid,
            // the null argument formats as nothing and the line shows "D:+m" or "A:+m".
            var magData = deviceReading.Mags.FirstOrDefault(msr => !msr.Field.IsNaN());
            var depthData = deviceReading.DepthSensors.FirstOrDefault(dsr => !dsr.Depth.IsNaN());
            var altimeterData = deviceReading.Altimeters.FirstOrDefault(asr => !asr.Altitude.IsNaN());

            if (magData == null || magData.Field.IsNaN())
                return string.Empty;

            var sb = new StringBuilder();
            sb.Append("*");
            sb.AppendFormat("{0:yy}.{1:000}/{0:HH:mm:ss.f}", deviceReading.ReadingTime, deviceReading.ReadingTime.DayOfYear);
            sb.Append(" F:");
            sb.AppendFormat("{0:000000.000}", magData.Field);
            // The S, L, ms and Q fields are fixed text and do not come from the reading.
            sb.Append(" S:059");
            // The '+' is literal and the value has no sign section, so a negative depth of -3.2
            // would print as "D:+-003.2".
            sb.AppendFormat(" D:+{0:000.0}m", depthData?.Depth);
            sb.AppendFormat(" A:+{0:000.0}m", altimeterData?.Altitude);
            sb.Append(" L0");
            sb.Append(" 0212ms Q:39 ");
            sb.AppendFormat(" {0}", GetFlags());

            sb.AppendLine();

            return sb.ToString();
        }

        private static string GetFlags()
        {
            // Draws three independent flags: G with chance 1 in 10, W and P each with chance 1 in
            // 3. Each missing flag becomes a space, so the result is always three characters.
            var rand = new Random();
            var flags = "";
            flags += rand.Next(0, 10) < 1 ? "G" : " ";
            flags += rand.Next(0, 3) < 1 ? "W" : " ";
            flags += rand.Next(0, 3) < 1 ? "P" : " ";

            return flags;
        }
        #endregion



        #region Synapse Serial
        public static string FormatAsSynapseReading(this MagReadingVO magReadingVo,
            MagArrayReadingFormat readingFormat,
            NodeList? nodeListSnapshot,
            NodeList? liveNodes)
        {
            // Only ids 0 (full text), 1 (compact text) and 2 (Base64 binary) are known; any other
            // id yields an empty string, which callers can treat as no output.
            return readingFormat.Id switch
            {
                0 => GetDefaultReading(magReadingVo, nodeListSnapshot, liveNodes),
                1 => GetCompactReading(magReadingVo, nodeListSnapshot, liveNodes),
                2 => GetB64Reading(magReadingVo, nodeListSnapshot, liveNodes),
                _ => string.Empty,
            };
        }

        private static string GetDefaultReading(MagReadingVO magReadingVo,
            NodeList? nodeListSnapshot,
            NodeList? liveNodes)
        {
            // Text layout: '~', the reading time as HHmmss.fff (17:51:18.300 becomes
            // "175118.300"), one space-led field group per enabled sensor, then '*' and a
            // two-digit hex checksum.
            var sb = new StringBuilder();
            sb.Append("~");
            sb.Append(magReadingVo.ReadingTime.ToString("HHmmss.fff"));

            foreach (var nodeSnapshot in nodeListSnapshot)
            {
                var flatlined = false;
                // The live node is matched by serial number; if none is found, liveNode stays null
                // and every enabled sensor on this node is printed as flatlined.
                var liveNode = liveNodes.FirstOrDefault(n => n.SerialNumber == nodeSnapshot.SerialNumber);


                // Ordering by a bool descending puts matching sensors first, so each node's output
                // runs magnetometers, pressure, altimeters, tilt, then any other types in their
                // original order.
                var sensors = nodeSnapshot.Sensors
                    .OrderByDescending(s => s.Type == SensorType.Mag)
                    .ThenByDescending(s => s.Type == SensorType.Pressure)
                    .ThenByDescending(s => s.Type == SensorType.Altimeter)
                    .ThenByDescending(s => s.Type == SensorType.Tilt);

                foreach (var sensorSnapshot in sensors)
                {
                    flatlined = false;
                    // A null power state counts as on. A node whose snapshot is off adds nothing,
                    // and neither does a disabled snapshot sensor, so the line's field count
                    // follows the snapshot.
                    if (nodeSnapshot.IsPowerOn ?? true)
                    {
                        if (sensorSnapshot.IsEnabled)
                        {
                            // A sensor is live only when the live node exists, is not powered off,
                            // and has an enabled sensor with the same type and slot; otherwise the
                            // dash placeholder is printed.
                            var liveSensor = liveNode?.Sensors.FirstOrDefault(s =>
                                s.Type == sensorSnapshot.Type && s.SlotId == sensorSnapshot.SlotId);
                            if (liveNode != null && (liveNode.IsPowerOn ?? true) && liveSensor?.IsEnabled == true)
                            {
                                //Its a live sensor and power is on!
                            }
                            else
                            {
                                flatlined = true;                            
                            }


                            switch (sensorSnapshot.Type)
                            {
                                // None adds no text, and any type outside the listed cases throws,
                                // so a new SensorType value must get a case in all three layouts.
                                case SensorType.None:
                                    break;
                                case SensorType.Altimeter:
                                    if (flatlined)
                                    {
                                        // Placeholders have the same width as a real value, so
                                        // columns stay aligned between live and flatlined sensors.
                                        sb.Append(" ---.-- --- --.- --");
                                    }
                                    else
                                    {
                                        var altimeter = magReadingVo.GetAltimeter(sensorSnapshot.SlotId);
                                        // A live sensor with a NaN value prints the same dashes as
                                        // a flatlined one, so the column stays aligned.
                                        if (!altimeter.Altitude.IsNaN())
                                            sb.AppendFormat(" {0:000.00} {1:000} 00.0 00", altimeter.Altitude,
                                                altimeter.SignalStrength);
                                        else
                                            sb.Append(" ---.-- --- --.- --");
                                    }

                                    break;
                                case SensorType.Pressure:
                                    if (flatlined)
                                    {
                                        sb.Append(" ----.-");
                                    }
                                    else
                                    {
                                        var depthReading = magReadingVo.GetDepth(sensorSnapshot.SlotId);
                                        if (!depthReading.Depth.IsNaN())
                                            sb.AppendFormat(" {0:0000.0}", depthReading.Depth);
                                        else
                                            sb.Append(" ----.-");
                                    }

                                    break;
                                case SensorType.Tilt:
                                case SensorType.Imu:
                                    if (flatlined)
                                    {
                                        sb.Append(" ---.- ---.- ---.-");
                                    }
                                    else
                                    {
                                        var tiltReading = magReadingVo.GetTilt(sensorSnapshot.SlotId);
                                        if (!tiltReading.Pitch.IsNaN() && !tiltReading.Roll.IsNaN() && !tiltReading.Heading.IsNaN())
                                            sb.AppendFormat(" {0:+000.0;-000.0} {1:+000.0;-000.0} {2:000.0}",
                                                tiltReading.Pitch, tiltReading.Roll,tiltReading.Heading);
                                        else
                                            sb.Append(" ---.- ---.- ---.-");
                                    }

                                    break;
                                case SensorType.Mag:
                                    if (flatlined)
                                    {
                                        sb.Append(" ---- -----.---");
                                    }
                                    else
                                    {
                                        var magReading = magReadingVo.GetMag(sensorSnapshot.SlotId);
                                        if (!magReading.Field.IsNaN())
                                            sb.AppendFormat(" {0:000}{1} {2:00000.000}", magReading.MeasurementTimeSpan,
                                                magReading.GetStatusString(), magReading.Field);
                                        else
                                            sb.Append(" ---- -----.---");
                                    }

                                    break;
                                default:
                                    throw new ArgumentOutOfRangeException();
                            }
                        }
                    }
                }
            }

            sb.Append("*");

            // add checksum
            var checksum = CalcChecksum(sb.ToString());
            sb.Append(checksum);

            sb.AppendLine();

            return sb.ToString();
        }

        private static string GetCompactReading(MagReadingVO magReadingVo,
            NodeList? nodeListSnapshot,
            NodeList? liveNodes)
        {
            // Follows the same node, power, live-match and ordering rules as GetDefaultReading,
            // with narrower fields per sensor.
            var sb = new StringBuilder();
            sb.Append("~");
            sb.Append(magReadingVo.ReadingTime.ToString("HHmmss.fff"));

            foreach (var nodeSnapshot in nodeListSnapshot)
            {
                var flatlined = false;
                var liveNode = liveNodes.FirstOrDefault(n => n.SerialNumber == nodeSnapshot.SerialNumber);


                var sensors = nodeSnapshot.Sensors
                    .OrderByDescending(s => s.Type == SensorType.Mag)
                    .ThenByDescending(s => s.Type == SensorType.Pressure)
                    .ThenByDescending(s => s.Type == SensorType.Altimeter)
                    .ThenByDescending(s => s.Type == SensorType.Tilt);

                foreach (var sensorSnapshot in sensors)
                {
                    flatlined = false;
                    if (nodeSnapshot.IsPowerOn ?? true)
                    {
                        if (sensorSnapshot.IsEnabled)
                        {
                            var liveSensor = liveNode?.Sensors.FirstOrDefault(s =>
                                s.Type == sensorSnapshot.Type && s.SlotId == sensorSnapshot.SlotId);
                            if (liveNode != null && (liveNode.IsPowerOn ?? true) && liveSensor?.IsEnabled == true)
                            {
                                //Its a live sensor and power is on!
                            }
                            else
                            {
                                flatlined = true;                            
                            }


                            switch (sensorSnapshot.Type)
                            {
                                case SensorType.None:
                                    break;
                                case SensorType.Altimeter:
                                    if (flatlined)
                                    {
                                        sb.Append(" ---.-- ---");
                                    }
                                    else
                                    {
                                        var altimeter = magReadingVo.GetAltimeter(sensorSnapshot.SlotId);
                                        if (!altimeter.Altitude.IsNaN())
                                            sb.AppendFormat(" {0:000.00} {1:000}", altimeter.Altitude,
                                                altimeter.SignalStrength);
                                        else
                                            sb.Append(" ---.-- ---");
                                    }

                                    break;
                                case SensorType.Pressure:
                                    if (flatlined)
                                    {
                                        sb.Append(" ----.-");
                                    }
                                    else
                                    {
                                        var depthReading = magReadingVo.GetDepth(sensorSnapshot.SlotId);
                                        if (!depthReading.Depth.IsNaN())
                                            sb.AppendFormat(" {0:+0000.0;-0000.0}", depthReading.Depth);
                                        else
                                            sb.Append(" ----.-");
                                    }

                                    break;
                                case SensorType.Tilt:
                                case SensorType.Imu:
                                    if (flatlined)
                                    {
                                        sb.Append(" --.- ---.-");
                                    }
                                    else
                                    {
                                        var tiltReading = magReadingVo.GetTilt(sensorSnapshot.SlotId);
                                        // Heading must be a number for the sensor to count as
                                        // valid, even though only pitch and roll are printed.
                                        if (!tiltReading.Pitch.IsNaN() && !tiltReading.Roll.IsNaN() && !tiltReading.Heading.IsNaN())
                                            sb.AppendFormat(" {0:+00.0;-00.0} {1:+000.0;-000.0}",
                                                tiltReading.Pitch, tiltReading.Roll);
                                        else
                                            sb.Append(" --.- ---.-");
                                    }

                                    break;
                                case SensorType.Mag:
                                    if (flatlined)
                                    {
                                        sb.Append(" - -----.---");
                                    }
                                    else
                                    {
                                        var magReading = magReadingVo.GetMag(sensorSnapshot.SlotId);
                                        if (!magReading.Field.IsNaN())
                                            sb.AppendFormat(" {0} {1:00000.000}",magReading.GetStatusString(), magReading.Field);
                                        else
                                            sb.Append(" - -----.---");
                                    }

                                    break;
                                default:
                                    throw new ArgumentOutOfRangeException();
                            }
                        }
                    }
                }
            }

            sb.Append("*");

            // add checksum
            var checksum = CalcChecksum(sb.ToString());
            sb.Append(checksum);

            sb.AppendLine();

            return sb.ToString();
        }

        private static string GetB64Reading(this MagReadingVO magReadingVo,
            NodeList? nodeListSnapshot,
            NodeList? liveNodes)
        {
            // Binary layout: the node and sensor values are packed into bytes and Base64-encoded
            // after "~HHmmss.fff " (the space is part of the time format). Placeholder dashes for
            // flatlined sensors go into the text before the Base64 block, not into the bytes.
            var sb = new StringBuilder();
            sb.Append("~");
            sb.Append(magReadingVo.ReadingTime.ToString("HHmmss.fff "));

            var sensorData = new List<byte>();
            foreach (var nodeSnapshot in nodeListSnapshot)
            {
                var flatlined = false;
                var liveNode = liveNodes.FirstOrDefault(n => n.SerialNumber == nodeSnapshot.SerialNumber);


                var sensors = nodeSnapshot.Sensors
                    .OrderByDescending(s => s.Type == SensorType.Mag)
                    .ThenByDescending(s => s.Type == SensorType.Pressure)
                    .ThenByDescending(s => s.Type == SensorType.Altimeter)
                    .ThenByDescending(s => s.Type == SensorType.Tilt);

                var idBytes =
                    MagArraySensorFlag.GetSensorTypes(nodeSnapshot.EnabledSensorFlag);
                // Two fixed bytes start each node's byte group, even for a powered-off node that
                // adds no sensor bytes.
                byte[] bytes = [0x0f, 0x08];
                sensorData.AddRange(bytes);

                foreach (var sensorSnapshot in sensors)
                {
                    flatlined = false;
                    if (nodeSnapshot.IsPowerOn ?? true)
                    {
                        if (sensorSnapshot.IsEnabled)
                        {
                            var liveSensor = liveNode?.Sensors.FirstOrDefault(s =>
                                s.Type == sensorSnapshot.Type && s.SlotId == sensorSnapshot.SlotId);
                            if (liveNode != null && (liveNode.IsPowerOn ?? true) && liveSensor?.IsEnabled == true)
                            {
                                //Its a live sensor and power is on!
                            }
                            else
                            {
                                flatlined = true;
                            }


                            switch (sensorSnapshot.Type)
                            {
                                case SensorType.None:
                                    break;
                                case SensorType.Altimeter:
                                    if (flatlined)
                                    {
                                        // A flatlined altimeter writes dashes into the text, while
                                        // a live altimeter with a NaN altitude adds nothing at
                                        // all.
                                        sb.Append(" ---.-- --- --.- --");
                                    }
                                    else
                                    {
                                        var altimeter = magReadingVo.GetAltimeter(sensorSnapshot.SlotId);
                                        if (!altimeter.Altitude.IsNaN())
                                        {
                                            int id = 4;
                                            byte serialStatus = 20;
                                            ushort freq = 100;
                                            // Altitude is stored in hundredths, so 12.34 m becomes
                                            // 1234 (0x04D2).
                                            ushort altitude = (ushort)(altimeter.Altitude * 100);

                                            var altitudeValues = new byte[6];
                                            // The two-byte copies overlap. On a little-endian host
                                            // the status copy at offset 1 overwrites id's high
                                            // byte and freq overwrites status's high byte, leaving
                                            // id, status, freq low/high and altitude low/high in
                                            // six bytes.
                                            BitConverter.GetBytes((short)id).CopyTo(altitudeValues, 0);
                                            BitConverter.GetBytes((short)serialStatus).CopyTo(altitudeValues, 1);
                                            BitConverter.GetBytes(freq).CopyTo(altitudeValues, 2);
                                            BitConverter.GetBytes(altitude).CopyTo(altitudeValues, 4);

                                            // Reversing the whole record writes altitude
                                            // big-endian first and ends with status and id, so
                                            // 12.34 m gives 04 D2 00 64 14 04.
                                            sensorData.AddRange(Enumerable.Reverse(altitudeValues));
                                        }
                                    }

                                    break;
                                case SensorType.Pressure:
                                    if (flatlined)
                                    {
                                        sb.Append(" ----.-");
                                    }
                                    else
                                    {
                                        var depthReading = magReadingVo.GetDepth(sensorSnapshot.SlotId);
                                        if (!depthReading.Depth.IsNaN())
                                        {
                                            var boundDepth = depthReading.Depth;
                                            // Depth is stored in tenths plus 50 as an unsigned
                                            // 16-bit value: 12.34 m becomes floor(123.4) + 50 =
                                            // 173, sent as 00 AD after the reverse.
                                            boundDepth = Math.Floor(boundDepth * 10);
                                            var magBytes = BitConverter.GetBytes((ushort)(boundDepth + 50));
                                            sensorData.AddRange(Enumerable.Reverse(magBytes));
                                        }


                                    }

                                    break;
                                case SensorType.Tilt:
                                case SensorType.Imu:
                                    if (flatlined)
                                    {
                                        sb.Append(" ---.- ---.- ---.-");
                                    }
                                    else
                                    {
                                        var tiltReading = magReadingVo.GetTilt(sensorSnapshot.SlotId);
                                        if (!tiltReading.Pitch.IsNaN() && !tiltReading.Roll.IsNaN() && !tiltReading.Heading.IsNaN())
                                        {
                                            // Each angle is stored in hundredths, with pitch and
                                            // roll signed and heading unsigned; a pitch of 1.5
                                            // becomes 150.
                                            var pitch = (short)(tiltReading.Pitch * 100);
                                            var roll = (short)(tiltReading.Roll * 100);
                                            var heading = (ushort)(tiltReading.Heading * 100);

                                            var orientationValues = new byte[6];
                                            // Heading, pitch and roll fill bytes 0-1, 2-3 and 4-5;
                                            // after the reverse the order becomes roll, pitch,
                                            // heading, each big-endian.
                                            BitConverter.GetBytes(heading).CopyTo(orientationValues, 0);
                                            BitConverter.GetBytes(pitch).CopyTo(orientationValues, 2);
                                            BitConverter.GetBytes(roll).CopyTo(orientationValues, 4);

                                            sensorData.AddRange(Enumerable.Reverse(orientationValues));
                                        }
                                    }

                                    break;
                                case SensorType.Mag:
                                    if (flatlined)
                                    {
                                        sb.Append(" ---- -----.---");
                                    }
                                    else
                                    {
                                        var magReading = magReadingVo.GetMag(sensorSnapshot.SlotId);
                                        if (!magReading.Field.IsNaN())
                                        {
                                            // The sign is dropped and the field is rounded to
                                            // thousandths before scaling, so only magnitude is
                                            // sent.
                                            var magField = Math.Round(Math.Abs(magReading.Field) * 1000) / 1000;

                                            var fieldBytes = new byte[6];
                                            // The two fixed bytes come first in the array but end
                                            // up last after the reverse.
                                            fieldBytes[0] = 0x47;
                                            fieldBytes[1] = 0x78;
                                            // The field is stored as an unsigned 32-bit value in
                                            // thousandths: 52.5 becomes 52500 (0x0000CD14), sent
                                            // as 00 00 CD 14 followed by the two fixed bytes in
                                            // swapped order.
                                            BitConverter.GetBytes((uint)(magField * 1000)).CopyTo(fieldBytes, 2);

                                            sensorData.AddRange(Enumerable.Reverse(fieldBytes));
                                        }
                                    }

                                    break;
                                default:
                                    throw new ArgumentOutOfRangeException();
                            }
                        }
                    }
                }
            }

            // The Base64 text contains neither '~' nor '*', so the checksum boundaries found by
            // CalcChecksum are unaffected.
            sb.Append(AddBytesToB64String(sensorData.ToArray()));
            sb.Append("*");

            // add checksum
            var checksum = CalcChecksum(sb.ToString());
            sb.Append(checksum);

            sb.AppendLine();

            return sb.ToString();
        }

        private static string AddBytesToB64String(byte[] bytes)
        {
            // A 255-character buffer holds at most 63 Base64 groups, which is 189 input bytes.
            // Larger byte arrays make TryToBase64Chars fail, and the method then returns an empty
            // string.
            var output = new char[255];
            if (Convert.TryToBase64Chars(bytes, output, out var written))
            {
                return new string(output[..written]);
            }

            return string.Empty;
        }

        /// <summary>
        /// XORs every character after the first '~' up to, but not including, the first '*', and
        /// returns the result as two uppercase hex digits. For "~AB*", 0x41 XOR 0x42 gives "03".
        /// </summary>
        public static string CalcChecksum(string sentence)
        {
            // Without a '~', IndexOf returns -1, so start is 0 and the XOR begins at the first
            // character.
            var start = sentence.IndexOf('~') + 1;
            var end = sentence.IndexOf('*');

            var chars = sentence.ToCharArray();
            // Seeding with the first character instead of zero means the loop begins at start + 1.
            // If end is not past start, only that single character is returned.
            int checksum = chars[start];
            for (int i = start + 1; i < end; i++)
            {
                checksum = checksum ^ chars[i];
            }
            return checksum.ToString("X2");
        }


        #endregion
    }
}
