using System.ComponentModel;
using System.Diagnostics;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model.Analysis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ELREVEX.Views.MagPlot
{
    /// <summary>
    /// Builds chunkers either synchronously or through the background worker, reusing an existing
    /// chunker when the new view is close enough to its coverage.
    /// </summary>
    public class ChunkerFactory : BackgroundWorker
    {
        protected TimeSpan ResolutionThreshold = TimeSpan.FromSeconds(0.1);
        int ALotOfNewChunks = 1000;

        public Chunker GetChunker(Model.IDataAccumulatorMagReading magReadings, ITimeline timeline, IList<AnalysisSeries> seriesList, double viewWidth, bool isNowMode = false)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            // Any unusable input yields an empty chunker instead of throwing, so callers never
            // receive null.
            if (magReadings == null || magReadings.Count < 1 || viewWidth < 3 || double.IsNaN(viewWidth) || seriesList == null || !seriesList.Any() || timeline.IsEmpty)
            {
                return new Chunker();
            }
            var newChunker = new Chunker();

            // One chunk per screen pixel: resolution is logged seconds divided by view width, e.g.
            // 3600 s over 1200 px gives 3 s per chunk.
            var resolution = TimeSpan.FromSeconds(timeline.LoggedDuration.TotalSeconds / viewWidth);
            var newStartIndex = magReadings.IndexAt(timeline.Start);
            var newEndIndex = magReadings.IndexAt(timeline.End);
            var readingsInTimelineRange = newEndIndex - newStartIndex + 1;
            // Rounded up so a fractional width still gets a chunk for its last partial pixel, e.g.
            // 799.5 px gives 800 chunks.
            var desiredChunks = Convert.ToInt32(Math.Ceiling(viewWidth));

            // Only deal with the deleted readings here. We have to 'fake' it here because the new chunker methods need index values from the readings array,
            // which helps in reusing previously cached chunks. We avoid the alternative of filtering out non-deleted readings and the subsequent rebuilding of the readings array.
            var readings = magReadings.Readings.Skip(newStartIndex).Take(readingsInTimelineRange).Where(r => !r.Deleted.HasValue).ToList();

            // Recompute these due to the filtering.
            readingsInTimelineRange = readings.Count;
            // Indices now refer to the filtered list, not to magReadings, so they always start at
            // zero.
            newStartIndex = 0;
            newEndIndex = readingsInTimelineRange - 1;
            // Every reading in range was deleted; an empty chunker is returned rather than
            // indexing an empty list.
            if (readingsInTimelineRange == 0)
            {
                return newChunker;
            }
            newChunker = PrepareTheChunker(ref newChunker, timeline, seriesList, readings, resolution, desiredChunks, newStartIndex, newEndIndex);          
            stopwatch.Stop();

            return newChunker;
        }

        public void GetChunkerAsync(Chunker chunker, Model.IDataAccumulatorMagReading magReadings, ITimeline timeline, IList<AnalysisSeries> seriesList, double viewWidth, bool isNowMode = false)
        {
            if (chunker == null)
            {
                chunker = new Chunker();
            }

            try
            {
                // Bad input still raises RunWorkerCompleted with an empty chunker, so listeners
                // always get a result.
                if (magReadings == null || magReadings.Count < 1 || double.IsNaN(viewWidth) || viewWidth < 2 || timeline.IsEmpty || !seriesList.Any())
                {
                    OnRunWorkerCompleted(new RunWorkerCompletedEventArgs(new Chunker(), null, false));
                    return;
                }

                var resolution = TimeSpan.FromSeconds(timeline.LoggedDuration.TotalSeconds / viewWidth);
                var desiredChunks = Convert.ToInt32(Math.Ceiling(viewWidth));
                var newStartIndex = magReadings.IndexAt(timeline.Start);
                var newEndIndex = magReadings.IndexAt(timeline.End);

                // We don't care about deleted readings here. These are dealt with (removed) in the chunker class, when the charting control calls the MagReading.MagReadingVOsInRange() on the chart control.
                PrepareTheChunkerAsync(chunker, timeline, seriesList, magReadings.Readings, resolution, desiredChunks, newStartIndex, newEndIndex);
            }
            catch (Exception)
            {
                // Exceptions are swallowed here; no completion event is raised in that case.
                return;
            }
        }

        // This method is called after the chunker has filled itself with new chunks asynchronously.
        private Chunker PrepareTheChunkerAsync(Chunker chunker, ITimeline timeline, IList<AnalysisSeries> seriesList, List<MagReadingVO> readings, TimeSpan resolution, int desiredChunks, int newStartIndex, int newEndIndex)
        {
            // A reusable chunker is extended in place and completes synchronously; otherwise a
            // fresh one is filled on the worker thread.
            if (IsChunkerReuseable(chunker, timeline, readings, resolution, newStartIndex, newEndIndex, desiredChunks))
            {
                chunker.Timeline = timeline; // The timeline may have changed significantly, even when the chunker is reusable, so we set it to the passed in (potentially new) one.
                // Chunks are appended before the view moves to the new end, so GotoTime lands on a
                // cached chunk.
                if (newEndIndex > chunker.EndReadingIndex)  // Then the chunk cache needs to be added to.
                {
                    chunker.AddChunksToEndOfCache(newEndIndex);
                    // Then, if the chunks were added to the end of the cache, we need to jump to the new cache location.
                    chunker.GotoTime(readings[newEndIndex].ReadingTime);
                }
                if (newStartIndex < chunker.StartReadingIndex) // Then the chunk cache needs to be added to, in the opposite direction.
                {
                    chunker.AddChunksToStartOfCache(newStartIndex);
                }
                OnRunWorkerCompleted(new RunWorkerCompletedEventArgs(chunker, null, CancellationPending));
            }
            else // Create a new chunker and fill it asynchronously.
            {
                // Series and timeline are copied before handing off to the worker, so edits on the
                // UI thread cannot change them mid-fill.
                var newSeries = seriesList.ToList(); // Take a copy of the list, as we're asynchronous and it can be modified elsewhere.
                var newTimeline = timeline.Copy(timeline.Start, timeline.End);
                newTimeline.Name = "Safe copy for chunker from timeline: " + timeline.Name;
                chunker = new Chunker(new ChunkerArgs(newTimeline, newSeries, readings, newStartIndex, newEndIndex, desiredChunks));
                // Throws if the worker is already busy; the caller's catch absorbs that.
                this.RunWorkerAsync(chunker);
            }

            if (CancellationPending) // Then we've been cancelled within the chunker.
            {
                Cancel();
            }
            return chunker;
        }

        /// <summary>
        /// Runs on the worker thread; the culture is set first so formatting inside the fill
        /// matches the rest of the program.
        /// </summary>
        protected override void OnDoWork(DoWorkEventArgs e)
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = Utils.MagCulture;
            var chunker = (Chunker) e.Argument;
            chunker.FillChunker(chunker.DesiredChunks, this);
            e.Result = chunker;
            base.OnDoWork(e);
        }

        // Returns the now up-to-date chunker that's just the right length and location.
        private Chunker PrepareTheChunker(ref Chunker chunker, ITimeline timeline, IList<AnalysisSeries> seriesList, List<MagReadingVO> readings, TimeSpan resolution, int desiredChunks, int newStartIndex, int newEndIndex)
        {
            if (IsChunkerReuseable(chunker, timeline, readings, resolution, newStartIndex, newEndIndex, desiredChunks))
            {
                chunker.Timeline = timeline; // The timeline may have changed significantly, even when the chunker is reusable, so we set it to the passed in (potentially new) one.
                // Chunks are added up to the required end, then the cursor is reset and moved to
                // the end reading.
                chunker.AddChunksToEndOfCache(newEndIndex); // We add chunks till we get to the index we require (close to the real-time reading).
                chunker.Reset(); // Then we reset to the start of the cache, ready for building the (new) chart.
                // Clamped because the end index can exceed the list after filtering, which would
                // otherwise throw.
                newEndIndex = Math.Min(newEndIndex, readings.Count - 1);
                chunker.GotoTime(readings[newEndIndex].ReadingTime);
            }
            else
            {
                chunker = new Chunker(timeline, seriesList, readings, newStartIndex, newEndIndex, desiredChunks);
            }
            return chunker;
        }

        /// <summary>
        /// Counts the chunker current when less than 100 ms of logged time lies between its end and
        /// the end reading.
        /// </summary>
        bool IsChunkerUpToDate(Chunker chunker, ITimeline timeline, List<MagReadingVO> readings, int endIndex)
        {
            if (chunker == null)
                return false;

            // Clamping keeps the index in range when the readings list is shorter than expected.
            endIndex = endIndex.ConstrainTo(0, readings.Count - 1);
            var oldTimelineEnd = chunker.EndTime;
            var newTimelineEnd = readings[endIndex].ReadingTime;
            var timeSlice = timeline.SumLoggedDuration(oldTimelineEnd, newTimelineEnd);
            return timeSlice < TimeSpan.FromMilliseconds(100);
        }

        /// <summary>
        /// Reuse requires overlapping time ranges, a resolution within ResolutionThreshold, and a
        /// modest number of new chunks that still fits the cache.
        /// </summary>
        bool IsChunkerReuseable(Chunker chunker, ITimeline timeline, List<MagReadingVO> readings, TimeSpan resolution, int startIndex, int endIndex, int desiredChunks)
        {
            if (chunker == null)
            {
                return false;
            }

            if (chunker.IsEmpty)
            {
                return false;
            }

            // We've passed in the wrong indices - this means that the readings must have been trimmed, so ignore the last reading (because we filled it with the real-time one?), and go back a step.
            endIndex = endIndex.ConstrainTo(0, readings.Count - 1);

            // Get the current boundaries of the chunker.
            // As we can show a max of 24 hours of data, the timespans here will be a maximum of 86,400,000.
            // As we can have ~ 1 reading per second, the readings array length will be a maximum of 86,400,000.
            var oldTimelineStart = chunker.StartTime;
            var oldTimelineEnd = chunker.EndTime;

            // Get the new boundaries that the chunker must cover.
            // As we can show a maximum of 24 hours data, the timespans here will be a maximum of 86,400.
            // As the readings list length can be a maximum of 86,400,000, then the indices will be maximum 86,400,000.
            var newTimelineEnd = readings[endIndex].ReadingTime;
            var newTimelineStart = readings[startIndex].ReadingTime;

            if (oldTimelineEnd < newTimelineStart) // It means we've dragged the chart so that it doesn't go over the existing chunker's timeline coverage at all. So, build a new chunker (!).
            {
                return false;
            }

            if (oldTimelineStart> newTimelineEnd) // It means we've dragged the chart so that it doesn't go over the existing chunker's timeline coverage at all. So, build a new chunker (!).
            {
                return false;
            }

            // If the change in resolution is too much; i.e. zooming in/out of the data, then we need to reset the chunker.
            if ((chunker.Resolution - resolution).Duration() > ResolutionThreshold)
            {
                return false;
            }

            // The time difference between the new locations of the timelines.
            // As we can show a max of 24 hours of data, the timespan here will be a maximum of 86,400,000.
            var excessPixels = timeline.SumLoggedDuration(oldTimelineEnd, newTimelineEnd);
            // See explanation on LoggedDuration. This is a small non-vital fix to deal with loss of data when record length has been trimmed.
            var requiredNewChunksFromReading = (excessPixels.TotalSeconds/resolution.TotalSeconds);
            // Appending past MaxSize would overflow the cache, so a new chunker is built instead.
            if (requiredNewChunksFromReading + chunker.ChunkCache.Chunks.Count > chunker.ChunkCache.MaxSize)
            {
                return false;
            }

            // If the excess pixels are too much (i.e. the new goal timeline is too far away from the existing chunker's timeline), then throw away the chunker and start again.
            if (requiredNewChunksFromReading > ALotOfNewChunks)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only requests cancellation; the worker must check CancellationPending to stop.
        /// </summary>
        public void Cancel()
        {
            this.CancelAsync();
        }
    }
}
