/*
 * Reads comma-separated base station lines by field position, with no header row; a line is
 * accepted only when parsing the whole line returns OK.
 */
using System.Collections.Generic;
using ELREVEX.Infrastructure;
using ELREVEX.Parsing.Base;
using ELREVEX.Parsing.MagParsers;

namespace ELREVEX.Parsing.BaseStation
{
    public class BaseStationCsvParser : BaseStationDelimitedParser
    {
        public BaseStationCsvParser()
        {
            Delimiter = ',';
            Name = "Base Station CSV Parser";
        }

        protected override List<IColumnDefinition> GetColumnDefinitions()
        {
            // Positions are zero-based indexes into the line after quotes are removed and it is
            // split on commas.
            return new List<IColumnDefinition>
            {
                new DateTimeDelimitedColumnDefinition("Date", 0, SetDate),
                new TimeDelimitedColumnDefinition("Time", 1, SetTime),
                new DoubleDelimitedColumnDefinition("Magnetic Field", 2, SetMagField),
            };
        }
    }
}
