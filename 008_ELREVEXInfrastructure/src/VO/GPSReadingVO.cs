/*
 * Base GPS reading that holds time, vessel position, fish position and fix quality, and converts
 * them to GeoPoint and GeoPlotPoint values. The two short constructors leave position at 0 and
 * fish coordinates at NaN, while the full constructor sets every value. IsValid is virtual and
 * GPSRMCReadingVO overrides it. Null is a lazily built shared reading with all values zero.
 */
using System;
using ELREVEX.Infrastructure.Geodesy;

namespace ELREVEX.Infrastructure.VO;

public class GPSReadingVO : ReadingVO
{
    private static GPSReadingVO _nullReading;

    public GPSReadingVO()
    {
        ReadingTime = DateTime.MinValue;
        Latitude = 0;
        Longitude = 0;
        FishLatitude = double.NaN;
        FishLongitude = double.NaN;
        FixQuality = 0;
    }

    public GPSReadingVO(DateTime time)
    {
        ReadingTime = time;
        Latitude = 0;
        Longitude = 0;
        FishLatitude = double.NaN;
        FishLongitude = double.NaN;
        FixQuality = 0;
    }

    public GPSReadingVO(DateTime readingTime, double latitude, double longitude, int fixQuality, double fishLatitude, double fishLongitude)
        : base(readingTime)
    {

        ReadingTime = readingTime;
        Latitude = latitude;
        Longitude = longitude;
        FixQuality = fixQuality;
        FishLatitude = fishLatitude;
        FishLongitude = fishLongitude;

    }

    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public double FishLatitude { get; set; }
    public double FishLongitude { get; set; }
    public int FixQuality { get; set; }
    public int ReadingId { get; set; }
    public virtual bool IsValid => FixQuality != (int)GpsFixQuality.Invalid;

    public GeoPoint ToFishGeoPoint()
    {
        // Builds a new point from the fish coordinates, which are NaN after either short
        // constructor.
        return new GeoPoint(FishLatitude, FishLongitude);
    }

    public GeoPoint ToGeoPoint()
    {
        return new GeoPoint(Latitude, Longitude);
    }

    public GeoPlotPoint ToGeoPlotPoint()
    {
        return new GeoPlotPoint(ReadingTime, Latitude, Longitude, FishLatitude, FishLongitude);
    }

    /// <summary>
    /// Null has fish coordinates of 0, unlike the NaN set by the short constructors. It is created
    /// on first access and then reused.
    /// </summary>
    public static GPSReadingVO Null => _nullReading ??= new GPSReadingVO(DateTime.MinValue, 0, 0, 0, 0, 0);

    /// <summary>
    /// Compares this reading with Null via Equals. GPSGGAReadingVO overrides this to test against
    /// its own Null instance.
    /// </summary>
    public override bool IsNull()
    {
        return this.Equals(Null);
    }
}
