using System;
using System.Collections.Generic;
using System.Linq;
using ELREVEX.Infrastructure.ExtensionMethods;

namespace ELREVEX.Infrastructure
{
    public class Timeline : ITimeline
    {
        public Timeline()
        {
            // Points more than 30 seconds apart start a new segment.
            this.GapDefinition = TimeSpan.FromSeconds(30);
            this.Segments = new List<TimeSegment>();
            Name = "Auto created";
        }

		public string Name { get; set; }

		// Holds cummulatively added-up durations of the TimeSegments in the 
		// _segments collection for speedier calcPosition and calcValue.
		private List<TimeSpan> _cumulativeLoggedDuration = new List<TimeSpan>();

		// A flag to let timeline know when the sums are out of sync with the
		// durations array.
		private bool _sumsAreInvalid = true;

		/// <summary>
		/// Entry i is the logged time of segments 0..i; segments 10 s, 5 s, 20 s give 10, 15, 35.
		/// </summary>
		public List<TimeSpan> CumulativeLoggedDuration
		{
			get
			{
				if (this._sumsAreInvalid)
					this.RecalcSums();

				return this._cumulativeLoggedDuration;
			}
		}

		public List<TimeSegment> Segments { get; set; }

		/// <summary>
		/// This is the maximum timespan where timestamps are continuously rising from a log reader's starting timestamps. 
		/// It allows for the fact that not all logging will occur at equally spaced time intervals, so a measure of "gap;" is useful.
		/// </summary>
		public TimeSpan GapDefinition { get; set; }

		/// <summary>
		/// Duration of the TimeSegments, i.e., the logged time.
		/// </summary>
		public TimeSpan LoggedDuration
		{
			get
			{
				if (this.Segments.Count == 0)
					return TimeSpan.Zero;

				if (this._sumsAreInvalid)
					this.RecalcSums();

				// The last cumulative entry is the whole logged duration.
				return this.CumulativeLoggedDuration.Last();
			}
		}

		/// <summary>
		/// Duration of the gaps in the time segments that define the timeline
		/// </summary>
		public TimeSpan GapsDuration => this.Duration - this.LoggedDuration;

		public DateRange DateRange => new DateRange(this.Start, this.End);

        /// <summary>
        /// Start time of the first time segment in the segements list. If timeline not properly formed
        /// it could be possible now that the segments are not in chonological order.
        /// </summary>
        public DateTime Start
        {
            get
            {
                if (this.IsEmpty)
                {
                    // An empty timeline reports MinValue for both Start and End, so Duration is
                    // zero.
                    return DateTime.MinValue;
                }
                else
                {
                    // Assumes segments are kept in time order; Start and End read only the first
                    // and last segment.
                    return this.Segments[0].Start;
                }
            }
        }

		public DateTime End
		{
			get
			{
				if (this.IsEmpty)
				{
					return DateTime.MinValue;
				}
				else
				{
					return this.Segments.Last().End;
				}
			}
		}

		/// <summary>
		/// End - Start of the timeline.
		/// </summary>
		public TimeSpan Duration => this.End - this.Start;

		public TimeSegment this[int index]
		{
			get
			{
				if (index < 0 || index > (this.Segments.Count - 1))
				{
					throw new System.Exception("Index out of bounds on TimeSegment.Segments");
				}

				return this.Segments[index];
			}
			set
			{
				if (index < 0 || index > (this.Segments.Count - 1))
				{
					throw new System.Exception("Index out of bounds on TimeSegment.Segments");
				}

				this.Segments[index] = value;
				// Replacing a segment can change any duration, so the sums are rebuilt on next
				// read.
				this.InvalidateSums();
			}
		}

		public bool IsEmpty => (this.Segments.Count == 0);

        public TimeSpan SumDurations()
        {
            TimeSpan runningTotal = TimeSpan.Zero;

            // Rebuilds the cache in place, one entry per segment in list order.
            this._cumulativeLoggedDuration.Clear();

            foreach (var item in this.Segments)
            {
                runningTotal += item.Duration;
                this._cumulativeLoggedDuration.Add(runningTotal);
            }

            return runningTotal;
        }

		/// <summary>
		/// Determines what position a given time is located on the timeline.  Position range is zero to 1.
		/// If the time is outside the range of the timeline, the closest end of the timeline will be returned, rounded to 0 or 1.
		/// </summary>
		/// <param name="time"></param>
		/// <returns></returns>
		public double CalcPosition(DateTime time, bool keepInBounds = true)
		{
            // When there are no segments to compare to, default posision to 0
            if (this.LoggedDuration == TimeSpan.Zero)
			{
				// Also covers a timeline whose segments are all single instants, which avoids
				// dividing by zero.
				return 0d;
			}

		    // before the start of the timeline
            if (time <= this.Start)
			{
				if (!keepInBounds)
				{
					// Before the start the result is negative, scaled by logged time rather than
					// wall time.
					return (time - this.Start).TotalMilliseconds / this.LoggedDuration.TotalMilliseconds;
                }
                else
                {
                    return 0d;
                }
			}

		    // after the end of the timeline
            if (time > this.End)
			{
				if (!keepInBounds)
				{
					// After the end the result exceeds 1 by the overrun as a fraction of logged
					// time.
					return 1 + ((time - this.End).TotalMilliseconds / this.LoggedDuration.TotalMilliseconds);
                }
                else
                {
                    return 1d;
                }
			}

		    // now we now that the time we are looking for is on a segment
            // Find the segment that contains the time
            int index = FindSegmentOnOrBefore(time);
            // Time is within Start..End here, so the index is at least 0.
            var seg = this.Segments[index];

            // Find elapsed logged time between start of timeline and end of the segment
            TimeSpan duration;

		    // if the time is at or past the end of the segment, use the logged duration
            // up to the end of the segment
            if (time >= seg.End)
            {
                // A time in the gap after this segment maps to the end of this segment, so gaps
                // collapse to one position.
                duration = this.CumulativeLoggedDuration[index];
            }
            else
            {
                // else subtract the part of the segment that lies after the time
                duration = this.CumulativeLoggedDuration[index] - (seg.End - time);
            }
            // Example: segments of 10 s and 30 s, time 5 s into the second, gives (10+5)/40 =
            // 0.375.
            return duration.TotalMilliseconds / this.LoggedDuration.TotalMilliseconds;
		}

		public DateTime CalcTime(double position, bool keepInBounds = true)
		{
			if (this.IsEmpty)
			{
				// Empty timelines map every position to MinValue.
				return DateTime.MinValue;
			}

			// position is at or before beginning of timeline
			if (position <= 0)
			{
               if (!keepInBounds)
                {
                    // SafeAdd is used because a negative offset from Start can run past the
                    // DateTime range.
                    return this.Start.SafeAdd(TimeSpan.FromSeconds(this.LoggedDuration.TotalSeconds * position));
                }
                else
                {
                    return this.Start;
                }
			}

            // position is at or after end of timeline
            if (position >= 1)
			{
				if (!keepInBounds)
				{
					return this.End.SafeAdd(TimeSpan.FromSeconds(this.LoggedDuration.TotalSeconds * (position - 1)));
                }
                else
                {
                    return this.End;
                }
			}

		    // now we know that the desired position is somewhere within the time segments and we have to find it

		    // Find time-offset corresponding to specified position
            TimeSpan desiredLoggedDuration = TimeSpan.FromMilliseconds(position * this.LoggedDuration.TotalMilliseconds);

            // Find index of the LoggedDuration value nearest that subtime
            int i = this.CumulativeLoggedDuration.BinarySearch(desiredLoggedDuration);

            // A miss gives the complement of the first entry larger than the target, which is the
            // segment that holds the target.
            if (i < 0)
            {
                // BinarySearch can return a negative value, meaning that the search 
                // location is nearest to the value AFTER the index you want.
                // I.e., if it stopped at -1, the value would be between 
                // index 0 (value -1) and 1 (value 10).  In the case of an
                // absolute miss, BinarySearch returns the bit complement of 
                // the nearest match.  See MSDN for more info.
                i = ~i;
            }

            // Clamped so rounding past the last sum still lands on the final segment.
            i = Math.Min(Math.Max(0, i), (this.Segments.Count - 1));

            var seg = this.Segments[i];

            // Walks back from the segment's end by the logged time still to come; with sums 10, 40
            // and target 15, segment 1 is chosen and the result is its End minus 25 s.
            return seg.End + (desiredLoggedDuration - this.CumulativeLoggedDuration[i]);
		}

		/// <summary>
		/// Sums timeline segments' durations between 2 times.
		/// </summary>
		/// <param name="startTime"></param>
		/// <param name="endTime"></param>
		/// <returns></returns>
        public TimeSpan SumLoggedDuration(DateTime startTime, DateTime endTime)
        {
            if (this.IsEmpty)
            {
                return TimeSpan.Zero;
            }

            if (startTime > endTime)
            {
                // Arguments in either order give the same sum.
                Utils.Swap(ref startTime, ref endTime);
            }

            if ((startTime > this.End) || (endTime < this.Start))
            {
                return TimeSpan.Zero;
            }

            var ts = new TimeSegment(startTime, endTime);
            var ret = new TimeSpan(0);

            foreach (TimeSegment seg in this.Segments)
            {
                // Only segments that truly overlap the window count; one that only touches an edge
                // adds nothing.
                if (seg.Overlaps(ts))
                {
                    TimeSpan current = seg.Duration;

                    if (seg.Contains(startTime))
                    {
                        // Trims the part of the segment before the window.
                        current -= startTime - seg.Start;
                    }

                    if (seg.Contains(endTime))
                    {
                        // Trims the part of the segment after the window.
                        current -= seg.End - endTime;
                    }

                    ret += current;
                }
            }
            return ret;
        }
		
        public bool AppendTime(DateTime time)
        {
            TimeSpan gapSize = time.Subtract(this.End);

            // Times before the current end are refused, not inserted.
            if (gapSize < TimeSpan.Zero)
            {
                return false;
            }

            // On an empty timeline End is MinValue, so the gap is huge; IsEmpty also forces the
            // first segment.
            if (gapSize > this.GapDefinition || this.IsEmpty)
            {
                this.Append(new TimeSegment(time, time));
            }
            else 
            {
                // Updates the cached last sum directly; this must precede moving End, since
                // LoggedDuration is read here.
                this._cumulativeLoggedDuration[this._cumulativeLoggedDuration.Count - 1] = this.LoggedDuration.Add(gapSize);
                // Extending the last segment keeps the point in the current run instead of opening
                // a new segment.
                this.Segments.Last().End = time;
            }

            return true;
        }

		/// <summary>
		/// Adds a TimeSegment to the end of the timeline.
		/// </summary>
		/// <param name="segment"></param>
		/// <returns></returns>
		public bool Append(TimeSegment segment)
		{
			// Segments must start strictly after the current end; the running sum is updated
			// incrementally, not invalidated.
			if (this.Segments.Count == 0 || segment.Start > this.Segments.Last().End)
			{
				this._cumulativeLoggedDuration.Add(this.LoggedDuration + segment.Duration);
				this.Segments.Add(segment);
			}
			else if (segment.Start < this.Segments.Last().End)
			{
				// Overlapping the existing end is treated as a caller error, while touching it
				// exactly returns false.
				throw new System.Exception("Error: Attempt to append time segment before end of timeline.");
			}
			else
			{
				return false;
			}
			return true;
		}

		public bool AddToStart(TimeSpan duration)
		{
            if (duration <= TimeSpan.Zero)
            {
                return false;
            }

			if (this.Segments.Count > 0)
			{
				// Only the first segment's start moves, so all cumulative sums change.
				this.Segments[0].Start = this.Start.Subtract(duration);
                this.InvalidateSums();
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Inserts a TimeSegment at the front start of the timeline.  Treats the first place in the timeline as time segment 0.
		/// </summary>
		/// <param name="segment"></param>
		/// <returns></returns>
		public bool Insert(TimeSegment segment)
		{
			if (this.Segments.Count == 0)
			{
				this.Segments.Add(segment);
				this.InvalidateSums();
				return true;
			}
			else if (segment.End < this.Segments.First().Start)
			{
				this.Segments.Insert(0, segment);
				this.InvalidateSums();
				return true;
			}
			else 
			{
				return false;
			}

		}

		// Clears the timeline
		public void Clear()
		{
			this.Segments.Clear();
			this._cumulativeLoggedDuration.Clear();
			// Marks the emptied cache stale so the next read rebuilds it from the segments.
			this.InvalidateSums();
		}

		// Does a binary search on the timeline to find the TimeSegment
		// that begins at or after time
		public int FindSegmentOnOrAfter(DateTime time)
		{
			if (this.IsEmpty || time > this.Segments.Last().End)
			{
				return -1;
			}

			var ts = new TimeSegment(time, time);
			// The comparer reports a segment containing the time as equal, so a hit returns that
			// segment.
			int ret = this.Segments.BinarySearch(ts, new TimeSegmentComparer());

			if (ret < 0)
			{
				// A miss gives the first segment starting after the time.
				ret = ~ret;
			}

			return ret;
		}
		// Does a binary search on the timeline to find the TimeSegment
		// that ends at or before time
		public int FindSegmentOnOrBefore(DateTime time)
		{
			if (this.IsEmpty || time < this.Segments.First().Start)
			{
				return -1;
			}

			var ts = new TimeSegment(time, time);
			int ret = this.Segments.BinarySearch(ts, new TimeSegmentComparer());

			if (ret < 0)
			{
				ret = ~ret;
				// A miss steps back to the segment that ended before the time, which is the one
				// preceding the gap.
				ret--;
            }

            return ret;
        }

		/// <summary>
		/// Used to generate timelines after loading a datastore
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="items"></param>
		/// <param name="getTime"></param>
		public void BuildTimeline<T>(IEnumerable<T> items, GetTimeDelegate<T> getTime)
		{
			this.Clear();
			if (!items.Any()) 
				return;

            // start tracks the previous point, so each gap check compares neighbours, not the
            // segment's first point.
            DateTime start = getTime(items.First()), segStart = start, cur = start;

			foreach (var item in items)
			{
				cur = getTime(item);
				// A jump larger than GapDefinition closes the run at the previous point and opens
				// a new one.
				if (cur - start > this.GapDefinition)
				{
					this.Append(new TimeSegment(segStart, start));
					segStart = cur;
				}

				start = cur;
			}

			// Make sure last time is put in panel
			this.Append(new TimeSegment(segStart, start));
		}

		// General version to allow MAG 5 to run on a start-time, survey-id based table.  Methods require
		// that the items have a start-time and end-time values.
		public void BuildTimeline<T>(IEnumerable<T> items, GetTimeDelegate<T> getStartTime, GetTimeDelegate<T> getEndTime)
		{
			this.Segments.Clear();
			this.InvalidateSums();

			if (!items.Any())
			{
				return;
			}

            T current = items.First(), segmentStart = current;

			foreach (var item in items)
			{
				// The gap runs from the previous item's end to this item's start.
				if (getStartTime(item) - getEndTime(current) > this.GapDefinition)
				{
					// Gap greater than acceptable, save the segment
					this.Append(new TimeSegment(getStartTime(segmentStart), getEndTime(current)));
					segmentStart = item;
				}

				current = item;
			}

			// Make sure last time is put in panel
			this.Append(new TimeSegment(getStartTime(segmentStart), getEndTime(current)));
		}

		public Timeline Copy(DateTime startTime, DateTime endTime)
		{
			var ret = new Timeline()
			{
				GapDefinition = this.GapDefinition
			};

			if (this.IsEmpty || startTime >= this.End || endTime <= this.Start)
			{
				return ret;
			}

			int startIx = FindSegmentOnOrAfter(startTime);
			int endIx = FindSegmentOnOrBefore(endTime);

			// When both times fall in the same gap, no logged time lies in the window, so the
			// copy is empty.
			if (endIx < startIx)
			{
				return ret;
			}

			for (int i = startIx; i <= endIx; ++i)
			{
				ret.Append(this.Segments[i].Copy());
			}

			// Clips the first and last copied segments to the requested window.
			if (ret.Segments[0].Start < startTime)
				ret.Segments[0].Start = startTime;

			if (ret.Segments.Last().End > endTime)
				ret.Segments.Last().End = endTime;

			// The trims change durations after the incremental sums were built.
			ret.RecalcSums();

			return ret;
		}

		// Copies time values off a timeline returning all the TimeSegments
		// that lie between two values.
		public Timeline Copy(TimeSpan loggedDuration, DateTime endTime)
		{
			if (loggedDuration <= TimeSpan.Zero)
			{
				return new Timeline();
			}

			DateTime startTime = this.SubtractLogged(endTime, loggedDuration);
			return Copy(startTime, endTime);
		}

		// Gets the time on a timeline a certain amount of logged time before another time,
		// truncating startTime at the beginning of the timeline.
		public DateTime SubtractLogged(DateTime endTime, TimeSpan loggedDuration)
		{
			if (loggedDuration <= TimeSpan.Zero)
			{
				return endTime;
			}

			// Find timeline gapPosition of endTime
			TimeSpan timeOption = this.CalcPosition(endTime, true) * this.LoggedDuration;
			DateTime result;

			// binary search can fail here, so flip the comparison around
			if (timeOption < loggedDuration)
			{
				// Not enough logged time before endTime, so the remainder is projected before
				// Start in wall time.
				result = this.Start + (timeOption - loggedDuration);
			}
			else
			{
				// Converts the remaining logged time back to a position and then to a time.
				result = this.CalcTime((timeOption - loggedDuration) / this.LoggedDuration);
			}

			return result;
		}

		// Returns the gap on the timeline, if there is one, that underlies the
		// time marked by the slider.  Useful for scrolling back through a timeline to find
		// gaps.
		public TimeSegment FindGap(DateTime time)
		{
			if (this.Segments.Count <= 1)
			{
				return null;
			}

			int index = this.FindSegmentOnOrBefore(time);
			if (index == -1)
			{
				return null;
			}

			// No segment follows the last one, so a time after it is not in a gap.
			if (index == this.Segments.Count - 1)
			{
				return null;
			}

			var ts1 = this.Segments[index];
			var ts2 = this.Segments[index + 1];

			// Times on a segment boundary count as logged, not in a gap.
			if (ts1.Contains(time))
			{
				return null;
			}

			if (ts2.Contains(time))
			{
				return null;
			}

			return new TimeSegment(ts1.End, ts2.Start);
		}

		// Finds the first gap, if any, between the sites from postion p1 in time to
		// position+1.  This method is useful for scanning a month at a time for gap
		// in shattered panels.
		public TimeSegment FindGapAt(double fromPosition, double toPosition)
		{
			if (this.Segments.Count <= 1)
			{
				return null;
			}

			// The first time included in the search window
			DateTime time = this.CalcTime(fromPosition);

			// The index of the first segment in the timeline that ends before 
			// the start of our search window.
			int index = this.FindSegmentOnOrBefore(time);
			if (index == -1)
			{
				return null;
			}

			if (index == this.Segments.Count - 1)
			{
				return null;
			}

			int index2 = index + 1;

			if (index2 >= this.Segments.Count)
			{
				return null;
			}

			var ts2 = this.Segments[index2];

			// The gap counts only if the next segment starts within the window.
			if (this.CalcPosition(ts2.Start) > toPosition)
			{
				return null;
			}

            // if we got here, the first gap after our start time
            // actually starts within our window, so return the gap
			return new TimeSegment(this.Segments[index].End, ts2.Start);
		}

		public bool TimeIsInGap(DateTime time)
		{
			return (this.FindGap(time) != null);
		}

		/// <summary>
		/// Checks to see whether a time is located in a gap in a timeline.
		/// If the time straddles the edge of a gap, the method returns false
		/// </summary>
		/// <param name="time"></param>
		/// <returns></returns>
		public bool IsTimeInGap(DateTime time, TimeSpan threshold)
		{
			var gap = this.FindGap(time);

			if (gap == null)
				return false;

			// Only times more than threshold from both edges count as inside the gap.
			return (time - gap.Start > threshold && gap.End - time > threshold);
		}


        private void RecalcSums()
        {
            this.SumDurations();
            this._sumsAreInvalid = false;
        }

        public bool Insert(DateTime time)
        {
            bool ret = false;

            // This is not an insert, just return
            if (time >= this.Start)
            {
                return false;
            }

            // If the time we want to add is a gap larger than what we consider
            // acceptable and not a gap then create a new TimeSeggment for it
            if ((this.Start - time) > this.GapDefinition)
            {
                // A gap larger than GapDefinition starts a new one-instant segment in front.
                ret = this.Insert(new TimeSegment(time, time));
            }
            else
            {
                // Else, set the first segment time to our time to
                // extend the segment
                this.Segments[0].Start = time;
                this.InvalidateSums();
                ret = true;
            }

            return ret;
        }

        private void InvalidateSums()
        {
            this._sumsAreInvalid = true;
        }

        /// <summary>
        /// Returns a timeline object with the stand-alone gaps of this timeline.
        /// </summary>
        /// <returns></returns>
        public Timeline GetGaps() => this.GetGaps(this);

        /// <summary>
        /// Returns a timeline object with the stand-alone gaps between this timeline and another timeline.
        /// </summary>
        /// <param name="timeline"></param>
        /// <returns></returns>
        public Timeline GetGaps(ITimeline timeline)
        {
            Timeline ret = new Timeline();

            // Gap before the other timeline's first segment, measured from this timeline's start.
            if (timeline.Start > this.Start)
            {
                TimeSegment firstGap = new TimeSegment(this.Start, timeline.Start);
                ret.Append(firstGap);
            }


            // Add Gaps between time segments
            for (int i = 0; i < timeline.Segments.Count - 1; i++)
            {
                // Gaps after this timeline's end are left out.
                if (timeline.Segments[i].End >= this.End)
                {
                    break;
                }

                TimeSegment timeSegmentGap = new TimeSegment(timeline.Segments[i].End, timeline.Segments[i + 1].Start);
                ret.Append(timeSegmentGap);
            }


            // add last gap on the right side
            if (timeline.End < this.End)
            {
                TimeSegment lastGap = new TimeSegment(timeline.End, this.End);
                ret.Append(lastGap);
            }

            return ret;
        }
    }
}
