using ELREVEX.Infrastructure;

namespace ELREVEX.Model;

/// <summary>
/// Cache of plotted GPS points with their bounds and scale, searchable by time and position.
/// </summary>
public interface IGeoPlotCache
{
    /// <summary>
    /// Clone copies points and metadata; CloneMetadata copies only the settings.
    /// </summary>
    IGeoPlotCache Clone();

    IGeoPlotCache CloneMetadata();

    double Scale { get; set; }
    GeoBounds Bounds { get; }
    List<GeoPlotPoint> Points { get; }
    void AddPoint(GeoPlotPoint gpsPoint);

    void Clear();

    /// <summary>
    /// True if there is GPS data
    /// </summary>
    bool HasData { get; }

    /// <summary>
    /// isSecondary selects a second source; the returned bounds cover what was loaded.
    /// </summary>
    GeoBounds LoadAll(bool isSecondary = false);

    GeoPlotPoint FindPointAtTime(DateTime time);

    /// <summary>
    /// Index form of FindPointAtTime, for callers that walk neighbouring points.
    /// </summary>
    int FindPointIndexAtTime(DateTime time);

    /// <summary>
    /// Returns the timestamp of the first point in the GPS that contains 'geoPoint'
    /// </summary>
    DateTime FindTimeNearPoint(GeoPoint geoPoint);

    /// <summary>
    /// Returns the GeoPlotPoint in the GPS that is closest in position to 'geoPoint'
    /// </summary>
    GeoPlotPoint FindPointNearestTo(GeoPoint geoPoint);

    /// <summary>
    /// Returns the GeoPlotPoint at 'time', or one earlier in time when none at 'time'
    /// </summary>
    int FindPointIndexAtTimeOrEarlier(DateTime time);
}
