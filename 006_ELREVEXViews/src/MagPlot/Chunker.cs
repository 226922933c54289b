using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model.Analysis;

namespace ELREVEX.Views.MagPlot
{
    /// <summary>
    /// What a chunker is built from, handed to the background worker before it is filled.
    /// </summary>
    public class ChunkerArgs
    {
        public ChunkerArgs(ITimeline timeline, IList<AnalysisSeries> seriesList, List<MagReadingVO> readings, int startIndex, int endIndex, int desiredChunks)
        {
            Timeline = timeline;
            SeriesList = seriesList;
            Readings = readings;
            StartIndex = startIndex;
            EndIndex = endIndex;
            DesiredChunks = desiredChunks;
        }

        public ITimeline Timeline { get; }
        public IList<AnalysisSeries> SeriesList { get; }
        public List<MagReadingVO> Readings { get; }
        public int StartIndex { get; }
        public int EndIndex { get; }
        public int DesiredChunks { get; }
    }

    /// <summary>
    /// The chunks a chunker holds, oldest first.
    /// </summary>
    public class ChunkCache
    {
        public List<Chunk> Chunks { get; } = new List<Chunk>();

        /// <summary>
        /// Most chunks a cache is extended to before a new chunker is built (a few screens' width).
        /// </summary>
        public int MaxSize { get; set; } = 20000;
    }

    /// <summary>
    /// Splits a run of readings into chunks of one plot pixel's logged time each (the resolution), so the mag plot
    /// draws one column per pixel however many readings fall in it. Deleted readings are skipped; gaps in the
    /// timeline get no chunks; a slice without readings inside a logged stretch is interpolated.
    /// The cursor (GotoTime, GetPreviousChunk) walks the chunks backwards from a time, as the plot is drawn
    /// from its end.
    /// </summary>
    public class Chunker
    {
        private List<MagReadingVO> readings;
        private IList<AnalysisSeries> seriesList;
        private int cursor;

        public Chunker()
        {
            ChunkCache = new ChunkCache();
            StartReadingIndex = -1;
            EndReadingIndex = -1;
        }

        public Chunker(ChunkerArgs args) : this()
        {
            Timeline = args.Timeline;
            seriesList = args.SeriesList;
            readings = args.Readings;
            RequestedStartIndex = args.StartIndex;
            RequestedEndIndex = args.EndIndex;
            DesiredChunks = args.DesiredChunks;
        }

        public Chunker(ITimeline timeline, IList<AnalysisSeries> seriesList, List<MagReadingVO> readings, int startIndex, int endIndex, int desiredChunks)
            : this(new ChunkerArgs(timeline, seriesList, readings, startIndex, endIndex, desiredChunks))
        {
            FillChunker(desiredChunks, null);
        }

        public ITimeline Timeline { get; set; }
        public ChunkCache ChunkCache { get; }
        public int DesiredChunks { get; private set; }
        public TimeSpan Resolution { get; private set; }

        private int RequestedStartIndex { get; set; }
        private int RequestedEndIndex { get; set; }

        public int StartReadingIndex { get; private set; }
        public int EndReadingIndex { get; private set; }

        public bool IsEmpty => ChunkCache.Chunks.Count == 0;

        public DateTime StartTime => IsEmpty ? DateTime.MinValue : ChunkCache.Chunks[0].StartTime;
        public DateTime EndTime => IsEmpty ? DateTime.MinValue : ChunkCache.Chunks[ChunkCache.Chunks.Count - 1].EndTime;

        private static TimeSpan CalcResolution(ITimeline timeline, int desiredChunks)
        {
            if (timeline == null || desiredChunks < 1)
                return TimeSpan.Zero;
            return TimeSpan.FromSeconds(timeline.LoggedDuration.TotalSeconds / desiredChunks);
        }

        /// <summary>
        /// Builds the chunks from the readings given at construction; stops early when the worker is cancelled.
        /// </summary>
        public void FillChunker(int desiredChunks, BackgroundWorker worker)
        {
            DesiredChunks = desiredChunks;
            Resolution = CalcResolution(Timeline, desiredChunks);
            ChunkCache.Chunks.Clear();
            StartReadingIndex = -1;
            EndReadingIndex = -1;
            if (readings == null || readings.Count == 0 || seriesList == null)
                return;

            var start = Math.Max(0, RequestedStartIndex);
            var end = Math.Min(RequestedEndIndex, readings.Count - 1);
            var chunks = BuildChunks(start, end, worker);
            if (chunks == null)
                return;
            ChunkCache.Chunks.AddRange(chunks);
            SetReadingIndices(start, end);
            cursor = ChunkCache.Chunks.Count;
        }

        /// <summary>
        /// Extends the cache forwards to newEndIndex; the last chunk is rebuilt, as it may have been part filled.
        /// </summary>
        public void AddChunksToEndOfCache(int newEndIndex)
        {
            if (IsEmpty || readings == null)
                return;
            newEndIndex = Math.Min(newEndIndex, readings.Count - 1);
            if (newEndIndex <= EndReadingIndex)
                return;

            var last = ChunkCache.Chunks[ChunkCache.Chunks.Count - 1];
            var from = last.HasReadings ? last.StartReadingIndex : EndReadingIndex + 1;
            ChunkCache.Chunks.RemoveAt(ChunkCache.Chunks.Count - 1);
            var chunks = BuildChunks(from, newEndIndex, null, last.StartTime);
            ChunkCache.Chunks.AddRange(chunks);
            SetReadingIndices(StartReadingIndex, newEndIndex);
        }

        /// <summary>
        /// Extends the cache backwards to newStartIndex; the first chunk is rebuilt, so slices stay whole.
        /// </summary>
        public void AddChunksToStartOfCache(int newStartIndex)
        {
            if (IsEmpty || readings == null)
                return;
            newStartIndex = Math.Max(newStartIndex, 0);
            if (newStartIndex >= StartReadingIndex)
                return;

            var first = ChunkCache.Chunks[0];
            var to = first.HasReadings ? first.EndReadingIndex : StartReadingIndex - 1;
            ChunkCache.Chunks.RemoveAt(0);
            var chunks = BuildChunks(newStartIndex, to, null);
            ChunkCache.Chunks.InsertRange(0, chunks);
            cursor += chunks.Count - 1;
            SetReadingIndices(newStartIndex, EndReadingIndex);
        }

        /// <summary>
        /// Takes a live reading into the end of the cache, once it stands in the readings list.
        /// </summary>
        public void RebuildAfterReading(MagReadingVO magReading)
        {
            if (IsEmpty || readings == null || magReading == null)
                return;

            var index = readings.LastIndexOf(magReading);
            if (index > EndReadingIndex)
            {
                AddChunksToEndOfCache(index);
            }
        }

        /// <summary>
        /// Puts the cursor after the chunk that holds time, so GetPreviousChunk returns that chunk first.
        /// </summary>
        public void GotoTime(DateTime time)
        {
            if (IsEmpty)
            {
                cursor = 0;
                return;
            }
            if (time >= EndTime)
            {
                cursor = ChunkCache.Chunks.Count;
                return;
            }
            var index = FindChunkIndexAtOrBefore(time);
            cursor = index + 1;
        }

        /// <summary>
        /// Puts the cursor back at the start of the cache.
        /// </summary>
        public void Reset()
        {
            cursor = 0;
        }

        /// <summary>
        /// The chunk before the cursor, moving the cursor back; null once the start of the cache is passed.
        /// </summary>
        public Chunk GetPreviousChunk()
        {
            if (cursor <= 0 || IsEmpty)
            {
                cursor = 0;
                return null;
            }
            cursor = Math.Min(cursor, ChunkCache.Chunks.Count);
            cursor--;
            return ChunkCache.Chunks[cursor];
        }

        /// <summary>
        /// The chunk whose slice holds time (in a gap, the chunk before it); null outside the cache.
        /// </summary>
        public Chunk FindChunkAtTime(DateTime time)
        {
            if (IsEmpty || time < StartTime || time > EndTime)
                return null;
            var index = FindChunkIndexAtOrBefore(time);
            return index < 0 ? null : ChunkCache.Chunks[index];
        }

        private int FindChunkIndexAtOrBefore(DateTime time)
        {
            var chunks = ChunkCache.Chunks;
            int lo = 0, hi = chunks.Count - 1, found = -1;
            while (lo <= hi)
            {
                var mid = (lo + hi) / 2;
                if (chunks[mid].StartTime <= time)
                {
                    found = mid;
                    lo = mid + 1;
                }
                else
                {
                    hi = mid - 1;
                }
            }
            return found;
        }

        private void SetReadingIndices(int start, int end)
        {
            StartReadingIndex = start;
            EndReadingIndex = end;
        }

        /// <summary>
        /// Chunks of the readings from start to end. Each slice is Resolution long, starting at its first reading;
        /// slices without readings between two readings of one logged stretch are interpolated, a gap starts afresh.
        /// Returns null when the worker is cancelled.
        /// </summary>
        private List<Chunk> BuildChunks(int start, int end, BackgroundWorker worker, DateTime? firstStart = null)
        {
            var chunks = new List<Chunk>();
            Chunk current = null;
            for (var i = start; i <= end; i++)
            {
                if (worker != null && worker.CancellationPending)
                    return null;

                var reading = readings[i];
                if (reading == null || reading.Deleted.HasValue)
                    continue;
                var time = reading.ReadingTime;

                if (current == null)
                {
                    current = NewChunk(firstStart.HasValue && firstStart.Value <= time ? firstStart.Value : time);
                }
                else if (time >= current.EndTime)
                {
                    // Close the slice; lay interpolated slices over the empty logged time up to this reading.
                    chunks.Add(current);
                    var sliceStart = time;
                    var empty = new List<Chunk>();
                    if (Resolution > TimeSpan.Zero && !IsGap(current.EndTime, time))
                    {
                        sliceStart = current.EndTime;
                        while (time >= sliceStart + Resolution && chunks.Count + empty.Count < ChunkCache.MaxSize)
                        {
                            empty.Add(NewChunk(sliceStart));
                            sliceStart += Resolution;
                        }
                    }
                    var next = NewChunk(sliceStart);
                    next.Add(readings, i, seriesList);
                    foreach (var chunk in empty)
                    {
                        chunk.Interpolate(current, next);
                    }
                    chunks.AddRange(empty);
                    current = next;
                    continue;
                }
                current.Add(readings, i, seriesList);
            }
            if (current != null)
                chunks.Add(current);
            return chunks;
        }

        private Chunk NewChunk(DateTime startTime)
        {
            return new Chunk(startTime, startTime + Resolution, seriesList.Count);
        }

        /// <summary>
        /// True when the middle of the time between two readings lies in a gap of the timeline.
        /// </summary>
        private bool IsGap(DateTime from, DateTime to)
        {
            if (Timeline == null || to <= from)
                return false;
            return Timeline.FindGap(from + TimeSpan.FromTicks((to - from).Ticks / 2)) != null;
        }
    }
}
