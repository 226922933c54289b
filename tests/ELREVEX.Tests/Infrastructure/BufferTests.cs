/*
 * Drives the reading buffers through their public calls, using readings placed at millisecond
 * offsets from T0. SortedMagReadingBuffer and the generic SortedBuffer fold items with nearby
 * times into one entry and keep entries in time order. DequeueOverflow releases the oldest entry
 * only while the count is above the constructor's capacity. RingBuffer and TimeRingBuffer keep
 * only the newest items up to capacity, and TimeRingBuffer searches them through a time selector.
 */
using System;
using System.Linq;
using ELREVEX.Infrastructure.Buffer;
using ELREVEX.Infrastructure.VO;
using Xunit;

namespace ELREVEX.Tests.Infrastructure
{
    /// <summary>
    /// The buffers live readings pass through: sensors of one time merged into one reading,
    /// late arrivals put in order, the oldest released once over capacity.
    /// </summary>
    public class BufferTests
    {
        private static readonly DateTime T0 = new DateTime(2024, 3, 5, 10, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Builds a reading with one mag in the given slot. The slot decides where the field lands
        /// once readings are merged.
        /// </summary>
        private static MagReadingVO Reading(double ms, int slotId, double field)
        {
            var reading = new MagReadingVO(false) { ReadingTime = T0.AddMilliseconds(ms) };
            reading.Mags.Add(new MagSensorReadingVO { SlotId = slotId, Field = field });
            return reading;
        }

        [Fact]
        public void SensorsWithinTenMillisecondsMergeIntoOneReading()
        {
            var buffer = new SortedMagReadingBuffer(10);

            // MergeReading returns true only when the reading joined an existing entry. The first
            // reading starts an entry, and the one 5 ms later joins it.
            Assert.False(buffer.MergeReading(Reading(0, 1, 50001)));
            Assert.True(buffer.MergeReading(Reading(5, 2, 50002)));
            Assert.False(buffer.MergeReading(Reading(10, 5, 50005)));   // 10 ms is outside the tolerance

            Assert.Equal(2, buffer.Length);
            // Slot 2's field comes out as PortField and slot 1's as StarboardField, so the merged
            // entry carries both sensors.
            Assert.Equal(50002, buffer.First().PortField);
            Assert.Equal(50001, buffer.First().StarboardField);
        }

        [Fact]
        public void LateReadingsAreSortedIn()
        {
            var buffer = new SortedMagReadingBuffer(10);

            // Readings arrive out of time order, and each carries its own offset as its field, so
            // the stored order can be read back from MagneticField.
            foreach (var ms in new[] { 1000, 3000, 2000, 500 })
                buffer.MergeReading(Reading(ms, 0, ms));

            Assert.True(buffer.IsSorted());
            var fields = new System.Collections.Generic.List<double>();
            // Enumeration yields the entries oldest first.
            foreach (var reading in buffer)
                fields.Add(reading.MagneticField);
            Assert.Equal(new double[] { 500, 1000, 2000, 3000 }, fields);
        }

        [Fact]
        public void AReadingJustBeforeTheOldestMergesIntoIt()
        {
            var buffer = new SortedMagReadingBuffer(10);
            buffer.MergeReading(Reading(1000, 1, 1));

            // Merging also works backwards in time: 995 ms lies within tolerance before the 1000
            // ms entry, so it joins that entry rather than being inserted ahead of it.
            Assert.True(buffer.MergeReading(Reading(995, 2, 2)));
            Assert.Equal(1, buffer.Length);
        }

        [Fact]
        public void DequeueOverflowReleasesTheOldestOnceOverCapacity()
        {
            // With capacity 2, three separate readings leave the buffer one entry over capacity.
            var buffer = new SortedMagReadingBuffer(2);
            foreach (var ms in new[] { 1000, 2000, 3000 })
                buffer.MergeReading(Reading(ms, 0, ms));

            // Only the oldest entry, at 1000 ms, is released. After that the count equals the
            // capacity, so a second call returns false.
            Assert.True(buffer.DequeueOverflow(out var released));
            Assert.Equal(1000, released.MagneticField);
            Assert.False(buffer.DequeueOverflow(out _));
        }

        [Fact]
        public void SortedBufferMergesWithinItsInclusiveTolerance()
        {
            var merged = 0;
            // Capacity 3. Each item is its own time, and the merge delegate only counts its calls.
            var buffer = new SortedBuffer<DateTime>(3, t => t, (a, b) => merged++);

            buffer.MergeItem(T0.AddMilliseconds(20));
            buffer.MergeItem(T0);
            buffer.MergeItem(T0.AddMilliseconds(10));   // exactly 10 ms from both
            buffer.MergeItem(T0.AddMilliseconds(40));

            // The items arrive at 20, 0, 10 and 40 ms, and only the 10 ms item merges. Three
            // entries remain, at 0, 20 and 40 ms, and the 10 ms item has joined just one of its
            // two neighbours.
            Assert.Equal(1, merged);
            Assert.Equal(3, buffer.Length);
            Assert.True(buffer.IsSorted());
            // Entries before 30 ms sit at indices 0 and 1, so the last match is index 1.
            Assert.Equal(1, buffer.FindIndexOfLast(t => t < T0.AddMilliseconds(30)));
        }

        [Fact]
        public void RingBufferKeepsTheNewestItemsOldestFirst()
        {
            // With capacity 3, adding 1 to 5 overwrites the two oldest items.
            var buffer = new RingBuffer<int>(3);

            foreach (var i in Enumerable.Range(1, 5))
                buffer.Add(i);

            Assert.Equal(3, buffer.Count);
            Assert.Equal(new[] { 3, 4, 5 }, buffer.ToArray());
            // Index 0 is the oldest item kept, not the first slot of the storage.
            Assert.Equal(3, buffer[0]);
        }

        /// <summary>
        /// 1400 ms is nearer to 1000 than to 2000. 9000 ms lies past the last reading, so 3000 is
        /// the closest.
        /// </summary>
        [Theory]
        [InlineData(0, 0)]
        [InlineData(1400, 1000)]
        [InlineData(1500, 2000)]   // equal distances: the later wins
        [InlineData(9000, 3000)]
        public void TimeRingBufferFindsTheClosestReading(double ms, double expected)
        {
            // The capacity equals the number of readings added, so none is overwritten.
            var buffer = new TimeRingBuffer<MagReadingVO>(4, r => r.ReadingTime);
            foreach (var t in new[] { 0, 1000, 2000, 3000 })
                buffer.Add(Reading(t, 0, t));

            Assert.Equal(expected, buffer.FindClosest(T0.AddMilliseconds(ms)).MagneticField);
        }

        [Fact]
        public void TimeRingBufferFindsNothingWhenEmpty()
        {
            // An empty buffer returns null rather than throwing.
            Assert.Null(new TimeRingBuffer<MagReadingVO>(4, r => r.ReadingTime).FindClosest(T0));
        }
    }
}
