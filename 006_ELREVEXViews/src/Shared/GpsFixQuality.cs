namespace ELREVEX.Views.Shared
{
    /// <summary>
    /// The NMEA GGA fix quality codes the GPS icon tests for (see FixQualityConverter for all of them).
    /// </summary>
    public enum GpsFixQuality
    {
        /// <summary>0: invalid fix.</summary>
        Faulted = 0,

        /// <summary>1: a standard GPS fix.</summary>
        Normal = 1,

        /// <summary>8: simulated.</summary>
        Simulator = 8,
    }
}
