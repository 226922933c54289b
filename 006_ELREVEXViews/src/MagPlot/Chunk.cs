using System;
using System.Collections.Generic;
using System.Diagnostics;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model.Analysis;

namespace ELREVEX.Views.MagPlot
{
    /// <summary>
    /// One plotted column: the readings of one time slice summed, with the highest and lowest value of
    /// each series. Sums, highs and lows are index-aligned with the series list the chunker was built from.
    /// </summary>
    [DebuggerDisplay("Chunk {StartTime} - {EndTime}")]
    public class Chunk
    {
        public Chunk(DateTime startTime, DateTime endTime, int seriesCount)
        {
            StartTime = startTime;
            EndTime = endTime;
            StartReadingIndex = -1;
            EndReadingIndex = -1;
            SeriesSums = new List<double>(seriesCount);
            SeriesCounts = new List<int>(seriesCount);
            SeriesHighs = new List<double>(seriesCount);
            SeriesLows = new List<double>(seriesCount);
            for (var i = 0; i < seriesCount; i++)
            {
                SeriesSums.Add(double.NaN);
                SeriesCounts.Add(0);
                SeriesHighs.Add(double.NaN);
                SeriesLows.Add(double.NaN);
            }
        }

        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }

        public int StartReadingIndex { get; set; }
        public int EndReadingIndex { get; set; }

        public List<double> SeriesSums { get; }
        public List<int> SeriesCounts { get; }
        public List<double> SeriesHighs { get; }
        public List<double> SeriesLows { get; }

        /// <summary>
        /// True when no reading fell in this slice and its values lie on the line between the readings either side.
        /// </summary>
        public bool IsInterpolated { get; set; }

        public bool HasReadings => StartReadingIndex >= 0;

        /// <summary>
        /// Adds the reading at index to every series; NaN values count for nothing.
        /// </summary>
        public void Add(List<MagReadingVO> readings, int index, IList<AnalysisSeries> seriesList)
        {
            if (StartReadingIndex < 0)
                StartReadingIndex = index;
            EndReadingIndex = index;

            for (var i = 0; i < seriesList.Count; i++)
            {
                var series = seriesList[i];
                if (series.GetValue == null)
                    continue;

                var value = series.GetCorrectedReadingValue(readings[index]);
                if (double.IsNaN(value))
                    continue;

                SeriesSums[i] = series.SeriesAggregator(readings, index, SeriesSums[i]);
                SeriesCounts[i]++;
                if (double.IsNaN(SeriesHighs[i]) || value > SeriesHighs[i])
                    SeriesHighs[i] = value;
                if (double.IsNaN(SeriesLows[i]) || value < SeriesLows[i])
                    SeriesLows[i] = value;
            }
        }

        /// <summary>
        /// Fills an empty slice with the values on the line from the previous chunk to the next one.
        /// </summary>
        public void Interpolate(Chunk before, Chunk after)
        {
            IsInterpolated = true;
            var span = (after.StartTime - before.StartTime).TotalSeconds;
            var part = span > 0 ? (StartTime - before.StartTime).TotalSeconds / span : 0.5;
            for (var i = 0; i < SeriesSums.Count; i++)
            {
                var beforeAverage = before.CalcSeriesAverage(i);
                var value = beforeAverage + (after.CalcSeriesAverage(i) - beforeAverage) * part;
                if (double.IsNaN(value))
                    continue;
                SeriesSums[i] = value;
                SeriesCounts[i] = 1;
                SeriesHighs[i] = value;
                SeriesLows[i] = value;
            }
        }

        public double CalcSeriesAverage(int seriesIndex)
        {
            var count = SeriesCounts[seriesIndex];
            return count > 0 ? SeriesSums[seriesIndex] / count : double.NaN;
        }
    }
}
