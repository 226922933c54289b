using System;
using System.Collections.Generic;

namespace ELREVEX.Infrastructure
{
	/// <summary>
	/// A class to compare timeline items.  A given instance of TimeSegment returns 0 (i.e., "equals") when the 
	/// DateTime being looked for is contained within it.
	/// </summary>
	public class TimeSegmentComparer : IComparer<TimeSegment>
	{
		/// <summary>
		/// Segments that overlap or touch compare as equal; used to binary search a single-instant
		/// probe against sorted, non-overlapping segments.
		/// </summary>
		public int Compare(TimeSegment first, TimeSegment second)
		{
			if (first.Start > second.End)
			{
				return 1;
			}

			if (first.End < second.Start)
			{
				return -1;
			}

			return 0;
		}
	}

	/// <summary>
	/// A time segment represents one effectively contiguous block of time.
	/// </summary>
	public class TimeSegment
	{
		public TimeSegment(DateTime start, DateTime end)
		{
            // Reversed bounds are swapped, so Start is never after End at construction; the
            // setters do not enforce this later.
            if (start > end)
            {
                this.Start = end;
                this.End = start;
            }
            else
            {
                this.Start = start;
                this.End = end;
            }
        }

        public TimeSegment Copy()
        {
            return new TimeSegment(this.Start, this.End);
        }


        /// <summary>
        /// The starting time of the segment.
        /// </summary>
        public DateTime Start { get; set; }

		/// <summary>
		/// The ending time of the segment.
		/// </summary>
		public DateTime End { get; set; }

		/// <summary>
		/// The duration of the time segment.
		/// </summary>
		public TimeSpan Duration => (this.End - this.Start);

		/// <summary>
		/// Returns true if the given DateTime is inside of this segment.
		/// </summary>
		/// <param name="time"></param>
		/// <returns></returns>
		public bool Contains(DateTime time)
		{
			// Both ends are inclusive.
			return (time >= this.Start && time <= this.End);
		}

		public bool Overlaps(TimeSegment ts)
		{
			// Using DeMorgan's law, overlaps is true when:
			return !(this.End <= ts.Start || this.Start >= ts.End);
		}

		/// <summary>
		/// Truncates the segment to lie between the minTime and maxTime endpoints, if necessary.
		/// </summary>
		/// <param name="minTime"></param>
		/// <param name="maxTime"></param>
		public void Clamp(DateTime minTime, DateTime maxTime)
		{
			DateTime minimum, maximum;

			// fix time if needed
			if (minTime > maxTime)
			{
				maximum = minTime;
				minimum = maxTime;
			}
			else
			{
				minimum = minTime;
				maximum = maxTime;
			}

			if (this.End > maximum)
			{
				this.End = maximum;
			}

			if (this.Start > maximum)
			{
				this.Start = maximum;
			}

			if (this.Start < minimum)
			{
				this.Start = minimum;
            }

			if (this.End < minimum)
			{
				this.End = minimum;
			}
        }
	}

}
