/*
 * Extends TimeSegment with a midpoint and a range covering every DateTime value.
 */
using System;

namespace ELREVEX.Infrastructure
{
    public class DateRange : TimeSegment
    {
        public DateRange(DateTime start, DateTime end) : base(start, end)
        {
        }
        
        /// <summary>
        /// Duration() keeps the half-span non-negative; for example, 10:00 to 12:00 gives 11:00.
        /// </summary>
        public DateTime Center =>
            Start + TimeSpan.FromMilliseconds((End - Start).Duration().TotalMilliseconds / 2);

        public static DateRange MaxValue = new DateRange(DateTime.MinValue, DateTime.MaxValue);
    }
}
