namespace ELREVEX.Infrastructure.Events
{
    /// <summary>
    /// Data sent with threshold change event.
    /// </summary>
    public struct ThresholdChangedEventArgs
    {
        /// <summary>
        /// Series visible name.
        /// </summary>
        public string Series;

        /// <summary>
        /// The good (min) threshold.
        /// </summary>
        public double Good;

        /// <summary>
        /// The bad (max) threshold.
        /// </summary>
        public double Bad;
    }
}
