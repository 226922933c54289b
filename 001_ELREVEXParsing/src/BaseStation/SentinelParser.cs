/*
 * Reads 30-character fixed-width rows: a 17-character date/time string at 0, a nine-character
 * field at 18 and two flag characters at 28.
 */
using System.Collections.Generic;
using ELREVEX.Parsing.Base;

namespace ELREVEX.Parsing.BaseStation
{
    public class SentinelParser : BaseStationFixedLengthParser
    {
        public SentinelParser()
        {
            TotalLineLength = 30;
            Name = "Sentinel Parser";
        }

        /// <summary>
        /// Hands the combined text to the shared converter with false as its second argument, and
        /// always reports success.
        /// </summary>
        protected bool SetDateTime(string s)
        {
            MagReading.ReadingTime = Parser.ConvertMagDateStringToDateTime(s, false);
            return true;
        }

        protected override List<IColumnDefinition> GetColumnDefinitions()
        {
            return
            [
                new StringFixedLengthColumnDefinition("Date/Time", 0, 17, SetDateTime),
                new DoubleFixedLengthColumnDefinition("Magnetic Field", 18, 9, SetMagField),
                new StringFixedLengthColumnDefinition("Flags", 28, 2, SetFlags)
            ];
        }
    }
}
