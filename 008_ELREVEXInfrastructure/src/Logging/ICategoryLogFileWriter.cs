namespace ELREVEX.Infrastructure.Logging
{
    /// <summary>
    /// Log file specific to a specific LogCategory.
    /// </summary>
    public interface ICategoryLogFileWriter
    {
        /// <summary>
        /// Log file will be specific to
        /// </summary>
        LogCategory LogCategory { get; set; }
    }
}
