namespace ELREVEX.Infrastructure.Events.Errors
{
    /// <summary>
    /// Flag the current problem with Local Time vs UTC
    /// </summary>
    public enum TimeErrorFlag
    {
        /// <summary>
        /// Where local time stands against UTC.
        /// </summary>
        Ok,
        Behind,
        Ahead
    }
}
