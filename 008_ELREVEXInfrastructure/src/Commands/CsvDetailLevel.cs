namespace ELREVEX.Infrastructure.Commands
{
    /// <summary>
    /// Indicates how detailed the CSV report should be.
    /// </summary>
    public enum CsvDetailLevel
    {
        /// <summary>
        /// Only the basic fields (Line name, Number, Fix, Geo, Mag).
        /// </summary>
        Basic,

        /// <summary>
        /// More data. (Add environmental data).
        /// </summary>
        Detailed,

        /// <summary>
        /// The kitchen sink.
        /// </summary>
        Full
    }
}
