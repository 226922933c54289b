namespace ELREVEX.Model
{
    /// <summary>
    /// The fix quality field of an NMEA GGA sentence; readings carry it as an int
    /// (GPSReadingVO.FixQuality), so callers compare against the cast value.
    /// </summary>
    public enum GpsFixQuality
    {
        /// <summary>0: no fix available.</summary>
        Invalid = 0,
    }
}
