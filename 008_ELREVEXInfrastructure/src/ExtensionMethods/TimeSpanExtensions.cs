/*
 * Formatting and comparison helpers for TimeSpan values. IsAM, IsPM and IsBetween test time-of-day
 * or range membership, VirtuallyEquals compares within a tolerance, and ConstrainTo clamps a span.
 * The remaining four methods render spans at different precisions: a rounded human-readable form,
 * a long form with milliseconds, and clock-style forms to tenths or thousandths of a second. The
 * clock forms write days separately because the "h" specifier only shows the 0–23 hour part.
 */
using System;

namespace ELREVEX.Infrastructure.ExtensionMethods
{
    public static class TimeSpanExtensions
    {
        public static bool IsPM(this TimeSpan t)
        {
            // Half-open range [12h, 24h), so a negative span or one of 24h or more is neither AM
            // nor PM.
            return TimeSpan.FromHours(12) <= t && t < TimeSpan.FromHours(24);
        }

        public static bool IsAM(this TimeSpan t)
        {
            return TimeSpan.Zero <= t && t < TimeSpan.FromHours(12);
        }

        public static bool IsBetween(this TimeSpan t, TimeSpan a, TimeSpan b)
        {
            // Inclusive at both ends and works whichever of a and b is larger.
            return (a <= t && t <= b || b <= t && t <= a);
        }

        public static bool VirtuallyEquals(this TimeSpan span, TimeSpan otherSpan, TimeSpan tolerance)
        {
            // Strictly less than the tolerance, so a zero tolerance never matches, even for equal
            // spans.
            return (span - otherSpan).Duration() < tolerance;
        }

        /// <summary>
        /// https://stackoverflow.com/a/7885999/3768982
        /// </summary>
        public static TimeSpan ConstrainTo(this TimeSpan span, TimeSpan minSpan, TimeSpan maxSpan)
        {
            // Whatever order the bounds arrive in, minBoundary ends up holding the larger one and
            // maxBoundary the smaller.
            TimeSpan minBoundary = maxSpan < minSpan ? minSpan : maxSpan;
            TimeSpan maxBoundary = maxSpan < minSpan ? maxSpan : minSpan;
            // Raises span to the lower bound, then caps it at the upper one. For example, bounds
            // 10s and 2s leave 5s unchanged and turn 1s into 2s.
            span = span < maxBoundary ? maxBoundary : span;
            span = span > minBoundary ? minBoundary : span;
            return span;
        }

        public static string ToTidyString(this TimeSpan theTimeSpan)
        {
            var retVal = string.Empty;

            var duration = theTimeSpan.Duration();
            // Spans under one second in magnitude print as seconds with one to three decimals,
            // e.g. 0.25 seconds gives "0.25s".
            if (duration.TotalSeconds < 1.0)
            {
                return theTimeSpan.TotalSeconds.ToString("0.0##s");
            }

            // Add a humanizing spacer so that we don't form a "second bump":
            theTimeSpan += TimeSpan.FromMilliseconds(499);
            // After adding 499 ms, a fraction above about half a second rounds up. For example,
            // 119.6s becomes 120.099s, which prints as "2m ".
            duration = theTimeSpan.Duration();

            // Days, hours and minutes are written only when nonzero, each followed by a space.
            if (duration.Days == 1)
                retVal += $"{theTimeSpan.Days}day ";
            else if (duration.Days > 0)
                retVal += $"{theTimeSpan.Days}days ";

            if (duration.Hours > 0)
                retVal += $"{theTimeSpan.Hours}h ";

            if (duration.Minutes > 0)
                retVal += $"{theTimeSpan.Minutes}m ";

            // Seconds are written as a whole number, and only when they are nonzero or nothing
            // else was written. A span like exactly 2m therefore ends with a trailing space.
            if (retVal.Length == 0 || theTimeSpan.Seconds > 0)
                retVal += $"{theTimeSpan.Seconds:0.###s}";

            return retVal;
        }

        /// <summary>
        /// No rounding is applied, and days, hours and minutes appear only when positive.
        /// </summary>
        public static string ToLongString(this TimeSpan theTimeSpan)
        {
            var retVal = string.Empty;
            if (theTimeSpan.Days == 1)
                retVal += $"{theTimeSpan.Days}day ";
            else if (theTimeSpan.Days > 0)
                retVal += $"{theTimeSpan.Days}days ";

            if (theTimeSpan.Hours > 0)
                retVal += $"{theTimeSpan.Hours}h ";

            if (theTimeSpan.Minutes > 0)
                retVal += $"{theTimeSpan.Minutes}m ";

            // Milliseconds appear only inside the seconds part. For example, 1m 5.04s gives "1m
            // 5.040s", while 1m 0.5s gives "1m " because Seconds is 0.
            if (retVal.Length == 0 || theTimeSpan.Seconds > 0)
            {
                retVal += $"{theTimeSpan.Seconds}";
                if (theTimeSpan.Milliseconds > 0)
                {
                    retVal += ".";
                    retVal += $"{theTimeSpan.Milliseconds:000}";
                }

                retVal += "s";
            }

            return retVal;
        }

        // hh:mm:ss.s
        public static string ToShortString(this TimeSpan theTimeSpan)
        {
            // The sign is taken from the original span, then everything else is formatted from the
            // absolute value so the components are never negative.
            var retVal = (theTimeSpan < TimeSpan.Zero) ? "-" : string.Empty;
            var AbsTimeSpan = theTimeSpan.Duration();

            if (AbsTimeSpan.Days > 0)
                retVal += $"{AbsTimeSpan.Days}d ";

            // For example, 1 day 2h 3m 4.5s gives "1d 2:03:04.5", and the negative of that span
            // gives "-1d 2:03:04.5".
            retVal += AbsTimeSpan.ToString(@"h\:mm\:ss\.f");
            return retVal;
        }

        // hh:mm:ss.sss
        public static string ToPreciseString(this TimeSpan theTimeSpan)
        {
            var retVal = string.Empty;
            var AbsTimeSpan = theTimeSpan.Duration();

            if (theTimeSpan < TimeSpan.Zero)
                retVal = "-";

            if (AbsTimeSpan.Days > 0)
                retVal += $"{AbsTimeSpan.Days}d ";

            // Same layout as ToShortString with three fractional digits, e.g. 2h 3m 4.5s gives
            // "2:03:04.500".
            retVal += AbsTimeSpan.ToString(@"h\:mm\:ss\.fff");
            return retVal;
        }
    }
}
