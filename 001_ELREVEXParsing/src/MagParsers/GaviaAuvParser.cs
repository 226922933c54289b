/*
 * Parses comma-delimited AUV log lines whose header names navigation columns and a magnetometer
 * response column. Header names are matched case-insensitively, and TIMESTAMP and MAGRESPONSE are
 * required. Navigation values go into the current MagReading and GpsReading through the inherited
 * setters. HandleMagResponse hands the response text to the injected IParser and builds a new
 * MagReadingVO from the first response. It then copies the AUV time, depth, altitude, tilt and GPS
 * time into that reading and makes it the current one, so the values merged are whatever
 * MagReading holds when the MAGRESPONSE column is applied.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Parsing.Base;
using ELREVEX.Parsing.Responses;
using ELREVEX.Parsing.Responses.Original;
using ELREVEX.Parsing.Responses.Syn;
using ELREVEX.Parsing.Templates;
using Unity;

namespace ELREVEX.Parsing.MagParsers
{
    public class GaviaAuvParser : HeaderedParserBase
    {
        /// <summary>
        /// Injected response parser; the constructor sets its Templates, which changes that
        /// instance for every other holder too.
        /// </summary>
        public IParser Parser { get; }
        /// <summary>
        /// Responses from the latest HandleMagResponse call; each call replaces them rather than
        /// appending.
        /// </summary>
        public Collection<IDeviceRO> MagResponses { get; set; }

        /// <summary>
        /// After the inherited setup, fix quality and satellite count are set to fixed values,
        /// since no column supplies them.
        /// </summary>
        protected override void InitResultObjects()
        {
            base.InitResultObjects();
            GpsReading.FixQuality = 1;
            GpsReading.SatelliteCount = 99;
        }

        protected override List<IColumnDefinition> GetColumnDefinitions()
        {
            return new List<IColumnDefinition>
            {
                new DoubleColumnDefinition("Latitude", "LATITUDE", false, SetLatitude),
                new DoubleColumnDefinition("Longitude", "LONGITUDE", false, SetLongitude),
                new DoubleColumnDefinition("Date/Time", "TIMESTAMP", true, SetTimeStamp),
                new DoubleColumnDefinition("Depth", "DEPTH", false, SetDepth),
                new DoubleColumnDefinition("Altitude", "ALTITUDE", false, SetAltitude),
                new DoubleColumnDefinition("Heading", "HEADING", false, SetHeading),
                new DoubleColumnDefinition("Pitch","PITCH", false, SetPitch),
                new DoubleColumnDefinition("Roll","ROLL", false, SetRoll),
                new StringColumnDefinition("Mag Response String","MAGRESPONSE", true, HandleMagResponse)
            };
        }

        /// <summary>
        /// Defaults to true; the constructor replaces it from the Auv.AuvTimeOverridesMagTime app
        /// setting, and bool.Parse throws if that setting is neither true nor false.
        /// </summary>
        protected bool AuvTimeOverridesMagTime = true;

        public GaviaAuvParser(IUnityContainer container, IParser parser)
        {
            Parser = parser;
            // Overrides the ';' set by HeaderedParserBase, so header and data lines are split on
            // commas.
            Delimiter = ',';
            Parser.Templates = MagTemplateList.GetOriginalReadingTemplateList();
            
            // if this parser has trouble parsing the magnetometer,
            // you can change this setting to false to use the magnetometer
            // supplied timestamp,
            AuvTimeOverridesMagTime = bool.Parse(Infrastructure.Utils.SafeGetAppSetting("Auv.AuvTimeOverridesMagTime", "true"));
        }

        protected override List<string> ExtractTokens(string line)
        {
            // c# tries to parse quoted strings into multiple fields.  This removes all
            // double quotes so that the comments are just one token.
            line = line.Replace("\"", "");

            int index = line.IndexOf('#');
            if (index != -1)
            {
                // pull the comment out using substring
                // so it does not break when the comma delimiter
                // is in the line.

                var comment = line.Substring(index, line.Length - index);

                line = line.Remove(index);
                var tokens = base.ExtractTokens(line);

                // replace the last token with the comment --
                // the code assumes that the comment is the last token.
                tokens[tokens.Count - 1] = comment;
                return tokens;
            }
            return base.ExtractTokens(line);
        }

        private Collection<IDeviceRO> ParseMagResponse(string line)
        {
            // The response starts at the first '~', else the first '#', else the first '*'; a '~'
            // wins even if a '#' comes earlier, and with none found the whole text is kept.
            // Example: x#a~b becomes ~b.
            int index = 0;
            if (line.Contains("~"))
            {
                index = line.IndexOf("~");
            }
            else if (line.Contains("#"))
            {
                index = line.IndexOf("#");
            }
            else
            {
                index = line.IndexOf("*");
            }

            if (index >= 0)
            {
                line = line.Substring(index);
            }

            // Add an EOL sequence so the parser knows when the end of
            // the fourth packet has been reached.
            return Parser.Parse(DateTime.UtcNow, line + "\n");
        }

        /// <summary>
        /// Only the first response decides: long and gradient readings replace MagReading, the
        /// listed Syn responses succeed without touching MagReading, and anything else, or no
        /// response, fails the column.
        /// </summary>
        private bool HandleMagResponse(string line)
        {
            MagResponses = ParseMagResponse(line);
            if (MagResponses == null || MagResponses.Count == 0)
            {
                return false;
            }

            MagReadingVO reading = null;
            switch (MagResponses[0])
            {
                case LongReadingRO rsp:
                    reading = CreateMagReadingFromLongReadingResponse(rsp);
                    break;

                case ExplorerGradReadingRO gRsp:
                    reading = CreateMagReadingFromExGradReadingResponse(gRsp);
                    break;

                case SynReadingRO _:
                case SynNodeListRO _:
                case SynDataFormatRO _:
                case SynSetSensorRO _:
                {
                    return true;
                }
                default:
                {
                    return false;
                }
            }

            if (reading == null)
            {
                return false;
            }

            // Merge must run before the swap, because afterwards the AUV values held in MagReading
            // would be gone.
            MergeAuvAndMagResponses(MagReading, ref reading);
            MagReading = reading;

            return true;
        }

        /// <summary>
        /// Copies from the AUV reading into the magnetometer reading; the sensor lists become new
        /// lists holding the same elements. A null magnetometer reading is left as is.
        /// </summary>
        public void MergeAuvAndMagResponses(MagReadingVO auvReading, ref MagReadingVO magReading)
        {
            if (magReading == null)
            {
                return;
            }

            // The override is controlled by the setting Auv.AuvTimeOverridesMagTime, which defaults to true.
            if (AuvTimeOverridesMagTime)
            {
                magReading.ReadingTime = auvReading.ReadingTime;
            }

            magReading.DepthSensors = auvReading.DepthSensors.ToList();
            magReading.Altimeters = auvReading.Altimeters.ToList();
            magReading.TiltSensors = auvReading.TiltSensors.ToList();

            magReading.GPSTime = auvReading.GPSTime;
        }

        /// <summary>
        /// Like the merge above, but copies only the reading time, when the setting allows it, and
        /// the GPS time.
        /// </summary>
        public void MergeAuvAndSynapseResponses(MagReadingVO auvReading, ref MagReadingVO magReading)
        {
            if (magReading == null)
            {
                return;
            }

            if (AuvTimeOverridesMagTime)
            {
                magReading.ReadingTime = auvReading.ReadingTime;
            }
            magReading.GPSTime = auvReading.GPSTime;
        }

        private MagReadingVO CreateMagReadingFromLongReadingResponse(LongReadingRO rsp)
        {
            if (rsp == null)
            {
                return null;
            }

            // Only these fields come from the response; all other fields keep MagReadingVO
            // defaults.
            return new MagReadingVO(rsp.ReadingTime)
            {
                MagneticField = rsp.MagneticField,
                SignalStrength = rsp.SignalStrength,
                Depth = rsp.Depth,
                Altitude = rsp.Altitude,
                LeakSensor = rsp.LeakSensor,
                MeasurementTime = rsp.MeasurementTime,
                SignalQuality = rsp.SignalQuality,
                WeakSignal = rsp.WeakSignal,
                PoorReading = rsp.PoorReading,
                InstrumentMistuned = rsp.InstrumentMistuned,
                GradientCondition = rsp.GradientCondition
            };
        }

        private MagReadingVO CreateMagReadingFromExGradReadingResponse(ExplorerGradReadingRO rsp)
        {
            if (rsp == null)
            {
                return null;
            }

            // The single leak value is the larger of the starboard and port leak values.
            return new MagReadingVO(rsp.ReadingTime)
            {
                StarboardField = rsp.StarboardField,
                StarboardDepth = rsp.StarboardDepth,
                StarboardSignalStrength = rsp.StarboardSignalStrength,
                StarboardMeasurementTime = rsp.StarboardMeasurementTime,
                PortField = rsp.PortField,
                PortDepth = rsp.PortDepth,
                PortSignalStrength = rsp.PortSignalStrength,
                PortMeasurementTime = rsp.PortMeasurementTime,

                LeakSensor = Math.Max(rsp.StarboardLeak, rsp.PortLeak),
            };
        }

        /// <summary>
        /// TIMESTAMP is Unix seconds in UTC; 90.5 gives the epoch plus 90.5 seconds. The same time
        /// is set on the GPS reading and as MagReading's GPS time.
        /// </summary>
        private bool SetTimeStamp(double unixSeconds)
        {
            MagReading.ReadingTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unixSeconds);
            GpsReading.ReadingTime = MagReading.ReadingTime;
            MagReading.GPSTime = GpsReading.ReadingTime;
            return true;
        }
    }
}
