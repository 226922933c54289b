/*
 * Parses ';'-delimited Iver AUV logs whose header row names the columns, matched
 * case-insensitively after trimming; TIME, DATE and MAG FIELD (NT) are required. Navigation,
 * attitude and magnetometer values go to the inherited setters, and the GPS reading gets fixed
 * quality values.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Parsing.Base;
using ELREVEX.Parsing.Responses;
using ELREVEX.Parsing.Templates;

namespace ELREVEX.Parsing.MagParsers
{
    public class IverAuvParser : HeaderedParserBase
    {
        public IverAuvParser()
        {
            Delimiter = ';';
            Name = "Iver AUV parser";
        }

        /// <summary>
        /// Fix quality 1 and satellite count 99 are set after the inherited setup, since no column
        /// supplies them.
        /// </summary>
        protected override void InitResultObjects()
        {
            base.InitResultObjects();
            GpsReading.FixQuality = 1;
            GpsReading.SatelliteCount = 99;
        }

        protected override List<IColumnDefinition> GetColumnDefinitions()
        {
            // Both spellings of the measurement time header feed SetMeasurementDuration, so either
            // is accepted. Headers must match exactly apart from case and outer spaces, so DFS
            // DEPTH(M) without a space differs from DFS DEPTH (M). DATE uses DateTime.TryParse in
            // the current culture.
            return new List<IColumnDefinition>
            {
                new DoubleColumnDefinition("Latitude", "LATITUDE", false, SetLatitude),
                new DoubleColumnDefinition("Longitude", "LONGITUDE", false, SetLongitude),
                new TimeSpanColumnDefinition("Time", "TIME",true, SetTime),
                new DateTimeColumnDefinition("Date", "DATE", true, SetDate),
                new DoubleColumnDefinition("Depth","DFS DEPTH(M)", false, SetDepth),
                new DoubleColumnDefinition("Altitude","DTB HEIGHT(M)", false, SetAltitude),
                new DoubleColumnDefinition("Magnetic Field", "MAG FIELD (NT)", true, SetMagField),
                new DoubleColumnDefinition("Signal Strength" ,"MAG SIGNAL STRENGTH",false, SetSignalStrength),
                new IntColumnDefinition("Leak Warning", "MAG LEAK", false, SetLeak),
                new IntColumnDefinition("Measurement Duration", "MAG TIME MEASUREMENT (MS)", false, SetMeasurementDuration),
                new IntColumnDefinition("Measurement Duration", "MAG MEASUREMENT TIME (MS)", false, SetMeasurementDuration),
                new IntColumnDefinition("Signal Quality", "MAG SIGNAL QUALITY", false, SetSignalQuality),
                new DoubleColumnDefinition("Heading", "INS HEADING", false, SetHeading),
                new DoubleColumnDefinition("Pitch","INS PITCH", false, SetPitch),
                new DoubleColumnDefinition("Roll","INS ROLL", false, SetRoll),
                new StringColumnDefinition("Warning Indicator","MAG WARNING MESSAGE", false, SetWarningMessage),
            };
        }
    }
}
