/*
 * Pins down how Timeline turns sample times into runs of logged time and maps between times and
 * positions from 0 to 1 that skip the gaps between runs. Most tests start from TwoRuns, whose runs
 * of 0-10 s and 100-130 s give 40 s logged, so a time's position is the logged seconds before it
 * divided by 40. Appending or inserting a time extends a run when the step is within the gap
 * definition and opens a new run otherwise. The cases here show steps of 10 s and 20 s staying in
 * a run and a step of 60 s starting one. A second class covers TimeSegment's bounds, overlap and
 * ordering rules, and DateRange's centre.
 */
using System;
using System.Linq;
using ELREVEX.Infrastructure;
using Xunit;

namespace ELREVEX.Tests.Infrastructure
{
    /// <summary>
    /// The timeline the mag plot, overview and time scale map positions through: logged time
    /// only, gaps collapsed.
    /// </summary>
    public class TimelineTests
    {
        /// <summary>
        /// Every time in these tests is an offset from this fixed UTC instant, so only the
        /// differences matter.
        /// </summary>
        private static readonly DateTime T0 = new DateTime(2024, 3, 5, 10, 0, 0, DateTimeKind.Utc);

        private static DateTime At(double seconds) => T0.AddSeconds(seconds);

        /// <summary>Two runs, 0-10 s and 100-130 s: 40 s logged, a 90 s gap.</summary>
        private static Timeline TwoRuns()
        {
            var timeline = new Timeline();
            // The identity selector passes the times straight through; the 90 s jump from 10 to
            // 100 is the only step long enough to split a run.
            timeline.BuildTimeline(new[] { 0, 5, 10, 100, 110, 120, 130 }.Select(s => At(s)), t => t);
            return timeline;
        }

        [Fact]
        public void BuildTimelineSplitsAtGapsLongerThanTheGapDefinition()
        {
            var timeline = TwoRuns();

            Assert.Equal(2, timeline.Segments.Count);
            Assert.Equal(At(10), timeline[0].End);
            Assert.Equal(At(100), timeline[1].Start);
            Assert.Equal(TimeSpan.FromSeconds(40), timeline.LoggedDuration);
            Assert.Equal(TimeSpan.FromSeconds(90), timeline.GapsDuration);
        }

        /// <summary>
        /// 5 s gives 5/40 = 0.125. 105 s comes after 10 + 5 logged seconds, so 15/40 = 0.375. A
        /// time before the start clamps to 0, and one after the end clamps to 1.
        /// </summary>
        [Theory]
        [InlineData(5, 0.125)]
        [InlineData(105, 0.375)]
        [InlineData(50, 0.25)]   // a time in the gap maps to the end of the run before it
        [InlineData(-20, 0.0)]
        [InlineData(500, 1.0)]
        public void CalcPositionCountsLoggedTimeOnly(double seconds, double position)
        {
            Assert.Equal(position, TwoRuns().CalcPosition(At(seconds)), 9);
        }

        [Theory]
        [InlineData(0.125, 5)]
        [InlineData(0.375, 105)]
        [InlineData(1.0, 130)]
        public void CalcTimeIsTheInverseOfCalcPosition(double position, double seconds)
        {
            // 0.375 is 15 logged seconds, which end 5 s into the second run, so the inverse gives
            // 105 s.
            Assert.Equal(At(seconds), TwoRuns().CalcTime(position));
        }

        [Fact]
        public void PositionsOutOfBoundsScaleByLoggedTimeWhenAllowed()
        {
            var timeline = TwoRuns();

            // Unclamped, -20 s lies 20 s before the start, so -20/40 = -0.5. Position 1.5 is 20 s
            // past the 130 s end, which is 150 s.
            Assert.Equal(-0.5, timeline.CalcPosition(At(-20), keepInBounds: false), 9);
            Assert.Equal(At(150), timeline.CalcTime(1.5, keepInBounds: false));
        }

        [Fact]
        public void AppendTimeExtendsTheLastRunOrOpensANewOne()
        {
            var timeline = TwoRuns();

            // 140 s is 10 s after the last run's end and extends that run. 200 s is 60 s later and
            // opens a third run of zero length. 150 s lies before the new end and is refused.
            // Logged time becomes 10 + 40 + 0 = 50 s.
            Assert.True(timeline.AppendTime(At(140)));
            Assert.True(timeline.AppendTime(At(200)));
            Assert.False(timeline.AppendTime(At(150)));

            Assert.Equal(3, timeline.Segments.Count);
            Assert.Equal(At(140), timeline[1].End);
            Assert.Equal(TimeSpan.FromSeconds(50), timeline.LoggedDuration);
        }

        [Fact]
        public void AppendRefusesASegmentOverlappingTheEnd()
        {
            var timeline = TwoRuns();

            // Assert.Throws<Exception> demands exactly System.Exception, not a subclass. A segment
            // starting at 120 s overlaps the 100-130 run; one starting at 130 s only touches it
            // and is refused with false instead.
            Assert.Throws<Exception>(() => timeline.Append(new TimeSegment(At(120), At(140))));
            Assert.False(timeline.Append(new TimeSegment(At(130), At(140))));
        }

        [Fact]
        public void InsertBeforeTheStartKeepsPositionsRight()
        {
            var timeline = TwoRuns();

            // The inserted 40 s run doubles logged time to 80 s. That makes -80 s equal to 20/80 =
            // 0.25, and 5 s comes after 40 + 5 logged seconds, so 45/80.
            Assert.True(timeline.Insert(new TimeSegment(At(-100), At(-60))));

            Assert.Equal(TimeSpan.FromSeconds(80), timeline.LoggedDuration);
            Assert.Equal(0.25, timeline.CalcPosition(At(-80)), 9);
            Assert.Equal(0.5 + 5.0 / 80, timeline.CalcPosition(At(5)), 9);
        }

        [Fact]
        public void InsertTimeWithinTheGapDefinitionExtendsTheFirstRun()
        {
            var timeline = TwoRuns();

            // -20 s is 20 s before the first run, so that run grows to -20..10 s and logged time
            // to 30 + 30 = 60 s, with no new segment.
            Assert.True(timeline.Insert(At(-20)));

            Assert.Equal(2, timeline.Segments.Count);
            Assert.Equal(At(-20), timeline.Start);
            Assert.Equal(TimeSpan.FromSeconds(60), timeline.LoggedDuration);
        }

        [Theory]
        [InlineData(50, true)]
        [InlineData(10, false)]   // segment boundaries count as logged
        [InlineData(120, false)]
        public void FindGapReturnsTheGapUnderATime(double seconds, bool inGap)
        {
            var timeline = TwoRuns();

            // 10 s sits on a run's boundary and 120 s inside a run, so both count as logged and no
            // gap is returned; 50 s falls in the 10-100 gap.
            var gap = timeline.FindGap(At(seconds));

            Assert.Equal(inGap, gap != null);
            if (inGap)
            {
                Assert.Equal(At(10), gap.Start);
                Assert.Equal(At(100), gap.End);
            }
        }

        [Fact]
        public void IsTimeInGapNeedsTheThresholdFromBothEdges()
        {
            var timeline = TwoRuns();

            // 50 s is 40 s from the gap's start and 50 s from its end, both at least 30 s; 20 s is
            // only 10 s from the start.
            Assert.True(timeline.IsTimeInGap(At(50), TimeSpan.FromSeconds(30)));
            Assert.False(timeline.IsTimeInGap(At(20), TimeSpan.FromSeconds(30)));
        }

        /// <summary>
        /// 5 to 105 takes 5 s from each run, 10 s in all, in either argument order. A window
        /// covering everything gives all 40 s, and one inside the gap gives none.
        /// </summary>
        [Theory]
        [InlineData(5, 105, 10)]
        [InlineData(105, 5, 10)]
        [InlineData(-50, 500, 40)]
        [InlineData(20, 90, 0)]
        public void SumLoggedDurationCountsOnlyLoggedTimeInTheWindow(double from, double to, double seconds)
        {
            Assert.Equal(TimeSpan.FromSeconds(seconds), TwoRuns().SumLoggedDuration(At(from), At(to)));
        }

        [Fact]
        public void CopyOfAWindowInsideAGapIsEmpty()
        {
            // The window from 20 s to 90 s lies wholly in the gap, so the copy comes back empty.
            Assert.True(TwoRuns().Copy(At(20), At(90)).IsEmpty);
        }

        [Fact]
        public void GetGapsListsTheGapsBetweenRuns()
        {
            // The gaps come back as a Timeline of their own, so its LoggedDuration is the 90 s
            // length of the gap.
            var gaps = TwoRuns().GetGaps();

            Assert.Single(gaps.Segments);
            Assert.Equal(TimeSpan.FromSeconds(90), gaps.LoggedDuration);
        }

        [Fact]
        public void EmptyTimelineMapsEverythingToItsDefaults()
        {
            var timeline = new Timeline();

            // With no segments, a position defaults to 0, a time to DateTime.MinValue, and a
            // segment search to -1.
            Assert.Equal(0, timeline.CalcPosition(T0));
            Assert.Equal(DateTime.MinValue, timeline.CalcTime(0.5));
            Assert.Equal(-1, timeline.FindSegmentOnOrBefore(T0));
        }
    }

    public class TimeSegmentTests
    {
        private static readonly DateTime T0 = new DateTime(2024, 3, 5, 10, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void ReversedBoundsAreSwapped()
        {
            // A start after the end is accepted and swapped, which leaves a positive 10 s
            // duration.
            var segment = new TimeSegment(T0.AddSeconds(10), T0);

            Assert.Equal(T0, segment.Start);
            Assert.Equal(TimeSpan.FromSeconds(10), segment.Duration);
        }

        [Theory]
        [InlineData(0, true)]
        [InlineData(10, true)]
        [InlineData(10.001, false)]
        public void ContainsIncludesBothEnds(double seconds, bool contains)
        {
            // Both ends are inclusive, so 10 s is inside and 10.001 s is not.
            Assert.Equal(contains, new TimeSegment(T0, T0.AddSeconds(10)).Contains(T0.AddSeconds(seconds)));
        }

        [Theory]
        [InlineData(5, 15, true)]
        [InlineData(10, 20, false)]   // touching is not overlapping
        [InlineData(-5, 0, false)]
        public void OverlapsNeedsSharedTime(double start, double end, bool overlaps)
        {
            // Overlap needs shared time of non-zero length. 5-15 shares 5 s, while 10-20 and -5..0
            // meet the segment only at an end.
            var segment = new TimeSegment(T0, T0.AddSeconds(10));

            Assert.Equal(overlaps, segment.Overlaps(new TimeSegment(T0.AddSeconds(start), T0.AddSeconds(end))));
        }

        [Fact]
        public void ClampTruncatesToTheLimitsInEitherOrder()
        {
            var segment = new TimeSegment(T0, T0.AddSeconds(10));

            // The limits are given high first and are still applied as 2..8.
            segment.Clamp(T0.AddSeconds(8), T0.AddSeconds(2));

            Assert.Equal(T0.AddSeconds(2), segment.Start);
            Assert.Equal(T0.AddSeconds(8), segment.End);
        }

        [Theory]
        [InlineData(5, 0)]
        [InlineData(10, 0)]
        [InlineData(11, 1)]
        [InlineData(-1, -1)]
        public void ComparerTreatsATimeInsideASegmentAsEqual(double seconds, int expected)
        {
            // A zero-length probe compares as 0 when its time is inside the segment, ends
            // included, as 1 after it and as -1 before it.
            var probe = new TimeSegment(T0.AddSeconds(seconds), T0.AddSeconds(seconds));

            Assert.Equal(expected, new TimeSegmentComparer().Compare(probe, new TimeSegment(T0, T0.AddSeconds(10))));
        }

        [Fact]
        public void DateRangeCenterIsHalfway()
        {
            // The centre of a one-minute range is 30 s after its start.
            Assert.Equal(T0.AddSeconds(30), new DateRange(T0, T0.AddMinutes(1)).Center);
        }
    }
}
