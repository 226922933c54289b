namespace ELREVEX.Infrastructure.Export
{
    /// <summary>
    /// Filter for export.
    /// </summary>
    public enum ReadingFilter
    {
        /// <summary>
        /// All targets and lines.
        /// </summary>
        All = 0,

        /// <summary>
        /// Only Targets.
        /// </summary>
        TargetsOnly,

        /// <summary>
        /// Only lines
        /// </summary>
        LinesOnly
    }
}
