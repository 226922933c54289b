/*
 * Reads 70-character fixed-width observatory rows. The date comes from characters 0 to 9, the time
 * from 12 characters at 11, and the total field from 8 characters at 62.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ELREVEX.Parsing.Base;

namespace ELREVEX.Parsing.BaseStation
{
    public class IntermagnetObservatoryParser : BaseStationFixedLengthParser
    {
        public IntermagnetObservatoryParser()
        {
            TotalLineLength = 70;
            Name = "Intermagnet Observatory Parser";
        }

        public override bool CanParse(string line)
        {
            line = line.TrimStart();
            // Matches "Reported", whitespace, then any three non-space characters followed by F,
            // so an XYZF header also matches.
            Regex r = new Regex(@"Reported\s+\S{3}F");
            if (r.IsMatch(line))
                return true;
            return false;
        }

        protected override List<IColumnDefinition> GetColumnDefinitions()
        {
            return
            [
                new DateTimeFixedLengthColumnDefinition("Date", 0, 10, SetDate),
                new TimeSpanFixedLengthColumnDefinition("Time", 11, 12, SetTime),
                new DoubleFixedLengthColumnDefinition("Magnetic Field", 62, 8, SetMagField)
            ];
        }
    }
}
