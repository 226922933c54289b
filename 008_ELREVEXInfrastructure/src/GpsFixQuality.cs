namespace ELREVEX.Infrastructure
{
    /// <summary>
    /// The fix quality field of an NMEA GGA sentence; readings carry it as an int
    /// (GPSReadingVO.FixQuality), so callers compare against the cast value. Model names code 0
    /// Invalid and the GPS icon names it Faulted (see FixQualityConverter for all the codes).
    /// </summary>
    public enum GpsFixQuality
    {
        /// <summary>0: no fix available.</summary>
        Invalid = 0,

        /// <summary>0: invalid fix, as the GPS icon shows it.</summary>
        Faulted = Invalid,

        /// <summary>1: a standard GPS fix.</summary>
        Normal = 1,

        /// <summary>8: simulated.</summary>
        Simulator = 8,
    }
}
