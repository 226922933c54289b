namespace ELREVEX.Infrastructure
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Definition of the Timeline interface.
    /// </summary>
    public interface ITimeline
    {
        /// <summary>
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        bool IsEmpty { get; }

        /// <summary>
        /// Gets the start time.
        /// </summary>
        DateTime Start { get; }

        /// <summary>
        /// Gets the end time.
        /// </summary>
        DateTime End { get; }

        /// <summary>
        /// Gets the duration of entire timeline.
        /// </summary>
        TimeSpan Duration { get; }

        /// <summary>
        /// Gets the logged duration.
        /// </summary>
        TimeSpan LoggedDuration { get; }

        /// <summary>
        /// Gets the gaps duration.
        /// </summary>
        TimeSpan GapsDuration { get; }

        /// <summary>
        /// Gets or sets the gap start time.
        /// </summary>
        TimeSpan GapDefinition { get; set; }

        /// <summary>
        /// Gets Gaps and Segments.
        /// </summary>
        List<TimeSegment> Segments { get; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        string Name { get; set; }

        /// <summary>
        /// Gets the date range.
        /// </summary>
        /// <value>The date range.</value>
        DateRange DateRange { get; }

        /// <summary>
        /// Gets or sets the <see cref="TimeSegment"/> at the specified index.
        /// </summary>
        TimeSegment this[int index] { get; set; }

        /// <summary>
        /// Appends time segment to the timeline.
        /// </summary>
        /// <param name="segment">The segment.</param>
        /// <returns>True if the append happened.</returns>
        bool Append(TimeSegment segment);

        /// <summary>
        /// Appends the time.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <returns>True if the append happened.</returns>
        bool AppendTime(DateTime time);

        /// <summary>
        /// Clears this instance.
        /// </summary>
        void Clear();

        /// <summary>
        /// Inserts, sorting as appropriate.
        /// </summary>
        /// <param name="segment">The segment.</param>
        /// <returns><c>true</c> if the insert happened. Otherwise <c>false</c>.</returns>
        bool Insert(TimeSegment segment);

        /// <summary>
        /// Copies the specified timeline between the defined time period and returns the resulting timeline.
        /// </summary>
        /// <param name="startTime">The starting time.</param>
        /// <param name="endTime">The ending time.</param>
        /// <returns>Timeline.</returns>
        Timeline Copy(DateTime startTime, DateTime endTime);

        /// <summary>
        /// Builds the timeline from a list of items.
        /// </summary>
        /// <typeparam name="T">Independent type.</typeparam>
        /// <param name="items">Enumerable list.</param>
        /// <param name="getStartTime">Method delegate to get the start of a time range.</param>
        /// <param name="getEndTime">Method delegate to get the end of a time range.</param>
        void BuildTimeline<T>(IEnumerable<T> items, GetTimeDelegate<T> getStartTime, GetTimeDelegate<T> getEndTime);

        /// <summary>
        /// Builds the timeline from a list of items.
        /// </summary>
        /// <typeparam name="T">Independent type.</typeparam>
        /// <param name="items">Enumerable list.</param>
        /// <param name="getTime">Method delegate to get a time.</param>
        void BuildTimeline<T>(IEnumerable<T> items, GetTimeDelegate<T> getTime);

        /// <summary>
        /// Calculates a position along a timeline.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <param name="keepInBounds">If set to true, keep the output value between 0.0 and 1.0.</param>
        /// <returns>A position in the range 0.0 through 1.0.</returns>
        double CalcPosition(DateTime time, bool keepInBounds = true);

        /// <summary>
        /// Calculates a time along a timeline.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="keepInBounds">If set to true, keep the time between the start and end times.</param>
        /// <returns>A time along the timeline.</returns>
        DateTime CalcTime(double position, bool keepInBounds = true);

        /// <summary>
        /// Finds the first time period on or after the given time.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <returns>First time period index on or after the time.</returns>
        int FindSegmentOnOrAfter(DateTime time);

        /// <summary>
        /// Finds the first time period on or before the provided time.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <returns>First time period on or before the time.</returns>
        int FindSegmentOnOrBefore(DateTime time);

        /// <summary>
        /// Indicates aTime sits in a timeline gap.
        /// </summary>
        /// <param name="time">The time to check.</param>
        /// <returns></returns>
        TimeSegment FindGap(DateTime time);

        /// <summary>
        /// Finds the first gap at the provided offsets.
        /// </summary>
        /// <param name="fromPosition"></param>
        /// <param name="toPosition"></param>
        /// <returns></returns>
        TimeSegment FindGapAt(double fromPosition, double toPosition);

        /// <summary>
        /// Sums the logged and gap time period durations.
        /// </summary>
        /// <returns>TimeSpan.</returns>
        TimeSpan SumDurations();

        /// <summary>
        /// Sums the logged duration from the start
        /// </summary>
        /// <param name="startTime">The starting time.</param>
        /// <param name="endTime">The ending time.</param>
        /// <returns>Time span of accumulated time.</returns>
        TimeSpan SumLoggedDuration(DateTime startTime, DateTime endTime);

        /// <summary>
        /// Adds the length of time to the end of the first segment.
        /// </summary>
        /// <param name="duration">The duration to add.</param>
        /// <returns>true if the segment was updated.</returns>
        bool AddToStart(TimeSpan duration);

        /// <summary>
        /// Gets the gaps.
        /// </summary>
        /// <returns>Timeline with only the gaps.</returns>
        Timeline GetGaps();

        /// <summary>
        /// Gets the gaps between two timelines.
        /// </summary>
        /// <param name="timeline">The timeline.</param>
        /// <returns>Timeline indicating all of the gaps.</returns>
        Timeline GetGaps(ITimeline timeline);

        /// <summary>
        /// Determines whether [is time in gap] [the specified time].
        /// </summary>
        /// <param name="time">The time.</param>
        /// <param name="threshold">The threshold.</param>
        /// <returns>
        ///   <c>true</c> if [is time in gap] [the specified time]; otherwise, <c>false</c>.
        /// </returns>
        bool IsTimeInGap(DateTime time, TimeSpan threshold);

        /// <summary>
        /// Copies the timeline.
        /// </summary>
        /// <param name="loggedDuration">Duration of the logged.</param>
        /// <param name="endTime">The end time.</param>
        /// <returns>Timeline.</returns>
        Timeline Copy(TimeSpan loggedDuration, DateTime endTime);

        /// <summary>
        /// Subtracts the logged time from given endTime.
        /// </summary>
        /// <param name="endTime">The end time.</param>
        /// <param name="loggedDuration">Duration of the logged.</param>
        /// <returns>Time.</returns>
        DateTime SubtractLogged(DateTime endTime, TimeSpan loggedDuration);
    }
}
