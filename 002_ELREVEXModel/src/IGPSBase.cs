using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Model;

/// <summary>
/// Shared GPS contract: connection, accumulated readings, fix state, timing and geometry queries.
/// </summary>
public interface IGPSBase
{
    IDeviceConnection Connection { get; set; }

    IDataAccumulatorGPSReading GPSReadings { get; set; }

    /// <summary>
    /// Defines whether the program has a recently-received GPS location to use.
    /// </summary>
    bool HasFreshData { get; }

    /// <summary>
    /// List of GuideLines
    /// </summary>
    List<GuideLineVO> GuideLines { get; }

    /// <summary>
    /// Whether GPS is in Log Mode
    /// </summary>
    bool IsLogging { get; set; }

    /// <summary>
    /// Whether GPS is currently sampling 
    /// </summary>
    bool IsSampling { get; set; }

    /// <summary>
    /// Read-only here, so validity is decided by the implementer, not set by callers.
    /// </summary>
    bool IsReadingValid { get; }

    DateTime ReadingTime { get; set; }

    /// <summary>
    /// Offset between GPS time and local time; AdjustTimeOffset shifts it by a clock change rather
    /// than replacing it.
    /// </summary>
    TimeSpan GPSTimeOffset { get; set; }

    void AdjustTimeOffset(TimeSpan clockChange);

    /// <summary>
    /// Gets or sets a value indicating the point at which the last sample was received.
    /// </summary>
    DateTime TimeReadingReceived { get; set; }

    double Latitude { get; set; }

    double Longitude { get; set; }

    /// <summary>
    /// Nullable because a zone may not be known yet; GetFirstUtmZone reports success separately for
    /// the same reason.
    /// </summary>
    int? UtmZone { get; set; }
    int FixQuality { get; set; }

    int SatelliteCount { get; set; }

    double Speed { get; set; }

    double Track { get; set; }

    /// <summary>
    /// Track of the towed fish, kept apart from the vessel Track.
    /// </summary>
    double FishTrack { get; set; }

    GeoPlotPoint LastValidPosition { get; set; }

    GPSReadingVO LastReading { get; }
    int ReadingID { get; set; }

    bool IsMainGps { get; }

    /// <summary>
    /// Time source that other devices align to; it may be any ISyncMaster, not necessarily this
    /// GPS.
    /// </summary>
    ISyncMaster SyncMaster { get; set; }

    /// <summary>
    /// Whether newest reading has valid lat und long information.
    /// </summary>
    bool HasValidPosition { get; set; }

    /// <summary>
    /// Covers the time between gps readings.
    /// </summary>
    IStopwatch InterReadingTimer { get; set; }

    void Load();
    void UpdateStatus();

    /// <summary>
    /// Distance of the current position from the line through start and end.
    /// </summary>
    double CrossTrackDistance(GeoPoint start, GeoPoint end);

    /// <summary>
    /// Replaces a reading already logged at readingIndex instead of appending.
    /// </summary>
    void ChangeLoggedReading(GPSReadingVO gpsReading, int readingIndex);

    GeoPoint GetGeoPoint();

    bool GetFirstUtmZone(out int? firstZone);

    GeoBounds GetSurveyBounds();

    double GetPathLength(DateRange range);

    /// <summary>
    /// Takes both the device time and the local receive time so the offset between them can be
    /// tracked.
    /// </summary>
    void UpdateTime(DateTime gpsTime, DateTime timeReceived);

    void SetDeviceConnection(IDeviceConnection conn);
}
