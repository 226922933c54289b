namespace ELREVEX.Infrastructure
{
    /// <summary>
    /// Indicate a deflection setting.
    /// </summary>
    public enum LongDeflectSetting
    {
        /// <summary>
        /// BOB can note turns and send longitudinal gradient.
        /// </summary>
        AutoOn,

        /// <summary>
        /// BOB is required to send longitudinal gradient.
        /// </summary>
        ForcedOn,

        /// <summary>
        /// No longitudinal gradient is wanted.
        /// </summary>
        Disabled
    }
}
