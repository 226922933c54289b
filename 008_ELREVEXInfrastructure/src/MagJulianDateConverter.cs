using ELREVEX.Infrastructure.Logging;
using System;

namespace ELREVEX.Infrastructure
{
    /// <summary>
    /// The MagJulianDateConverter class provides methods to convert between MAG's julian date system and
    /// .NET DateTime objects.
    /// MAG's menus use the Julian date system (i.e. 48 = Feb 17 of the given year).
    /// MAG saves Julian Dates as days (1-365), so Julian year 2012 is stored as calendar year 12.
    /// </summary>
    public class MagJulianDateConverter
    {
        /// <summary>
        /// Assumes <code>NeedsLeapYearFix</code> unless the given time is in the leap year bug window. For this
        /// to work it is important to save the date and time in its own properties, AND pass the date time
        /// in as one hour before like: if it is 8 am then pass in hour:7, minute=59, sec:59, millisecond=999
        /// Otherwise the shifted time behaves oddly, like going to 23:59:59, and it triggers the check again
        /// when it is passed back in.
        /// </summary>
        /// <param name="jdays"></param>
        /// <returns></returns>
        private static bool HasTransceiverBug(int jdays, int year, int month, int day)
        {
            // Compares the reader's own calendar date with the date its day-of-year count implies;
            // a one-day lead means the count skipped a day.
            DateTime transceiverDate = new DateTime(year, month, day, 0, 0, 0, DateTimeKind.Utc);

            DateTime baseDate = new DateTime(year, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Day-of-year is one-based, so day 1 adds zero days to January 1.
            DateTime non0Day = baseDate.Add(TimeSpan.FromDays((jdays - 1)));

            TimeSpan difference = transceiverDate - non0Day;

            // Only an exact one-day difference counts; any other mismatch leaves the flag false.
            return (difference == TimeSpan.FromDays(1));
        }

        /// <summary>
        /// Shared static state: the last ConvertToDate call with a calendar date decides whether
        /// every later day-of-year conversion is shifted, until Reset.
        /// </summary>
        public static bool NeedsLeapYearFix { get; set; } = false;

        public static DateTime ConvertToDate(int jdays,
            int year,
            int month,
            int day,
            int hour,
            int minute,
            int sec,
            int millisecond)
        {
            // This works by detecting when the timestamps in the reader's time do not match so that we can accommodate for the leap year error
            NeedsLeapYearFix = HasTransceiverBug(jdays, year, month, day);

            // The calendar fields are used as given; the day-of-year value only feeds the bug
            // check.
            return new DateTime(year, month, day, hour, minute, sec, millisecond, DateTimeKind.Utc);
        }

        /// <summary>
        /// Converts a MAG Julian day into a calendar date.
        /// </summary>
        /// <param name="jdays"></param>
        /// <param name="year"></param>
        public static DateTime ConvertToDate(int jdays, int year, bool fixLeapYearError = true)
        {
            // The shift applies from day 60 of a leap year on, e.g. day 61 of 2008 becomes day
            // 62, which maps to Mar-02.
            if (fixLeapYearError && NeedsLeapYearFix && DateTime.IsLeapYear(year) && jdays >= 60)
            {
                // February 60 2008->Feb-28
                // February 61 2008->Feb-29
                // March    61 2009->Mar-01 <-- should be Feb-29
                // This looks off by one because Julian Day is indexed to 1, so 1 should be January 1.
                jdays++;
            }

            DateTime baseDate = new DateTime(year, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Day 1 gives January 1, day 48 gives February 17.
            return baseDate.Add(TimeSpan.FromDays((jdays - 1)));
        }

        public static int ConvertToJulianDay(DateTime date)
        {
            // The inverse takes no account of the leap-year shift, so a shifted date does not
            // round-trip to the instrument's day number.
            return date.DayOfYear;
        }

        /// <summary>
        /// Clears the leap year bug detection
        /// </summary>
        public static void Reset()
        {
            // Call between separate data sources so one reader's detected bug does not shift
            // another's dates.
            NeedsLeapYearFix = false;
        }
    }
}
