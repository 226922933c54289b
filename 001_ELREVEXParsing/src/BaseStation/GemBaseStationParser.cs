/*
 * Reads space-separated base-station files whose header line starts with /ID and ends in an
 * eight-character date with a Roman-numeral month. CanParse decodes that date into LastDate. Each
 * data row's time then goes through SetTimeWithLastDate, which sets the reading's date from
 * LastDate before its time. The header therefore has to pass through CanParse before any rows are
 * parsed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ELREVEX.Parsing.Base;

namespace ELREVEX.Parsing.BaseStation
{
    public class GemBaseStationParser : BaseStationDelimitedParser
    {
        private const int InvalidMonth = 0;
        protected Dictionary<string, int> RomanNumerals;

        public GemBaseStationParser()
        {
            Delimiter = ' ';
            Name = "Gem Base Station Parser";
            RomanNumerals = new Dictionary<string, int>
            {
                { "I", 1 },
                { "II", 2 },
                { "III", 3 },
                { "IV", 4 },
                { "V", 5 },
                { "VI", 6 },
                { "VII", 7 },
                { "VIII", 8 },
                { "IX", 9 },
                { "X", 10 },
                { "XI", 11 },
                { "XII", 12 }
            };
        }

        private int RomanMonthToMonth(string romanMonth)
        {
            romanMonth = romanMonth.Trim();
            if (RomanNumerals.TryGetValue(romanMonth, out int month))
                return month;
            else return InvalidMonth;
        }

        public DateTime LastDate { get; set; }

        public bool SetTimeWithLastDate(TimeSpan t)
        {
            SetDate(LastDate);
            return SetTime(t);
        }

        protected List<string> GetColumns(string line)
        {
            return line.Split(Delimiter).ToList();
        }

        public override bool CanParse(string line)
        {
            line = line.Trim().ToUpper();
            
            if (!line.StartsWith("/ID") || line.Length <= 15)
                return false;
            
            // The last eight characters hold the day, month and year. For "05 IV 24", the first
            // two give day 5, the middle four trim to IV for month 4, and the last two become
            // 2024.
            string day = line.Substring(line.Length - 8, 8);

            if (!int.TryParse(day.Substring(0, 2), out int parsedDay))
                return false;
            
            int parsedMonth = RomanMonthToMonth(day.Substring(2, day.Length - 4));
            if (parsedMonth == InvalidMonth)
                return false;
            
            if (!int.TryParse("20" + day.Substring(day.Length - 2, 2), out int parsedYear))
                return false;

            // An impossible date, such as day 31 with month II, makes the constructor throw, so
            // the user is shown the decoded parts and the line is rejected.
            try
            {    
                LastDate = new(parsedYear, parsedMonth, parsedDay);
            }
            catch(Exception)
            {
                MessageBox.Show($"Error importing date from header. Found: {parsedYear}-{parsedMonth}-{parsedDay} (yy-mm-dd)");
                return false;
            }

            return true;
        }

        protected override List<IColumnDefinition> GetColumnDefinitions()
        {
            // Time comes from token 0, field from token 2 and signal strength from token 3, and
            // the ignored entry takes the place of token 1.
            return
            [
                new GemTimeDelimitedColumnDefinition("Time", 0, SetTimeWithLastDate),
                new IgnoredColumnDefinition(),
                new DoubleDelimitedColumnDefinition("Magnetic Field", 2, SetMagField),
                new DoubleDelimitedColumnDefinition("Signal Strength", 3, SetSignalStrength)
            ];
        }
    }
}
