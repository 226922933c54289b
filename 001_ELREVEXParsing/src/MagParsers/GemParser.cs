/*
 * Parses Gem magnetometer files whose header row names the columns. Header names are matched
 * case-insensitively, and time, nT and mm/dd/yyyy must be present for a file to be accepted. Each
 * data field goes to the setter of the definition its header matched, and unknown headers are
 * ignored.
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
    /// <summary>
    /// Parses any Gem Mag
    /// </summary>
    public class GemParser : HeaderedParserBase
    {
        /// <summary>
        /// Header and data lines are both split on this delimiter.
        /// </summary>
        public GemParser(char delimiter)
        {
            Delimiter = delimiter;
            Name = "Gem Parser";
        }

        /// <summary>
        /// The default delimiter matches the one HeaderedParserBase already sets.
        /// </summary>
        public GemParser()
        {
            Delimiter = ';';
            Name = "Gem Parser";
        }

        protected override List<IColumnDefinition> GetColumnDefinitions()
        {
            // The date column accepts only the exact MM/dd/yyyy form in the en-US culture; the
            // time column uses TimeSpan.TryParse.
            return new List<IColumnDefinition>
            {
                new TimeSpanColumnDefinition("Time", "time", true, SetTime),
                new DoubleColumnDefinition("Magnetic Field", "nT", true, SetMagField),
                new BoolColumnDefinition("Lock Indicator","L", false, SetLocked),
                new DoubleColumnDefinition("Signal Strength" ,"ampl" ,false, SetSignalStrength),
                new DoubleColumnDefinition("Latitude", "lat", false, SetLatitude),
                new DoubleColumnDefinition("Longitude", "lon", false, SetLongitude),
                new DoubleColumnDefinition("Altitude", "alt", false, SetAltitude),
                new IntColumnDefinition("Satellite Count","sat", false, SetSatelliteCount),
                new DoubleColumnDefinition("Altitude", "laser", false, SetAltitude),
                new DoubleColumnDefinition("Depth", "V-heater", false, SetDepth),
                new DoubleColumnDefinition("Heading", "V-supply", false, SetHeading),
                new DoubleColumnDefinition("Pitch", "sensor-temp", false, SetPitch),
                new DoubleColumnDefinition("Roll", "box-temp", false, SetRoll),
                new UsaDateTimeColumnDefinition("Date", "mm/dd/yyyy",true, SetDate),
            };
        }

        /// <summary>
        /// Stores the lock flag and always reports success.
        /// </summary>
        public bool SetLocked(bool isLocked)
        {
            IsLocked = isLocked;
            return true;
        }
    }
}
