/*
 * Holds the outcome of one date-range analysis: per-series results, duration, path length, bounds
 * and location.
 */
using ELREVEX.Infrastructure;

namespace ELREVEX.Model.Analysis;

public class AnalysisResult
{
    public List<AnalysisSeriesResult> SeriesResultList { get; set; }
    public TimeSpan Duration { get; set; }
    public double PathLength { get; set; }
    public GeoBounds GeoBounds { get; set; }
    public GeoPoint Location { get; set; }
}
