/*
 * GPS reading that adds satellite count, dilution, altitude, geoid height and
 * differential-correction fields to the base position reading. The parameterless constructor sets
 * the numeric extras to NaN and the strings to empty. The full constructor forwards position, fix
 * quality and fish coordinates to the base. Null is a lazily built shared instance with zeros and
 * "na" strings, and IsNull tests a reading against it.
 */
using System;

namespace ELREVEX.Infrastructure.VO;

public class GPSGGAReadingVO : GPSReadingVO
{
    /// <summary>
    /// The base parameterless constructor runs first, so ReadingTime starts as DateTime.MinValue,
    /// position as 0 and fish coordinates as NaN.
    /// </summary>
    public GPSGGAReadingVO()
    {
        SatelliteCount = 0;
        HorizontalDilution = double.NaN;
        Altitude = double.NaN;
        AltitudeUnit = "";
        GeoidHeight = double.NaN;
        GeoidHeightUnit = "";
        LastDGPSUpdate = double.NaN;
        DGPSStationID = "";
    }

    /// <summary>
    /// Arguments arrive as fish coordinates, then fix quality, but the base constructor takes fix
    /// quality before the fish coordinates, so the base call reorders them.
    /// </summary>
    public GPSGGAReadingVO(DateTime readingTime, double latitude, double longitude, double fishLatitude,
        double fishLongitude, int fixQuality, int satelliteCount,
        double horizontalDilution, double altitude, string altitudeUnit, double geoidHeight,
        string geoidHeightUnit, double lastDGPSUpdate, string dgpsStationID) : base(readingTime, latitude, longitude, fixQuality, fishLatitude, fishLongitude)
    {

        SatelliteCount = satelliteCount;
        HorizontalDilution = horizontalDilution;
        Altitude = altitude;
        AltitudeUnit = altitudeUnit;
        GeoidHeight = geoidHeight;
        GeoidHeightUnit = geoidHeightUnit;
        LastDGPSUpdate = lastDGPSUpdate;
        DGPSStationID = dgpsStationID;
    }
        
    public int SatelliteCount { get; set; }
    public double HorizontalDilution { get; set; }
    public double Altitude { get; set; }
    public string AltitudeUnit { get; set; }
    public double GeoidHeight { get; set; }
    public string GeoidHeightUnit { get; set; }
    public double LastDGPSUpdate { get; set; }
    public string DGPSStationID { get; set; }
    private static GPSGGAReadingVO _nullReading;
    public static GPSGGAReadingVO Null => _nullReading ??= new GPSGGAReadingVO(DateTime.MinValue, 0, 0, 0, 0, 0, 0, 0, 0, "na", 0, "na", 0, "na");

    /// <summary>
    /// Returns true when Equals matches this reading to the shared Null instance. Calling it
    /// creates Null on first use.
    /// </summary>
    public override bool IsNull()
    {
        return this.Equals(Null);
    }
}
