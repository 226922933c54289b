namespace ELREVEX.Infrastructure.Logging
{
    /// <summary>
    /// Daily log file of one LogCategory; the Logger rolls it over to a new file each UTC day.
    /// </summary>
    public class DailyCategoryLogFileWriter : LogFileWriter, ICategoryLogFileWriter
    {
        public DailyCategoryLogFileWriter(string filePath, LogCategory logCategory) : base(filePath)
        {
            LogCategory = logCategory;
        }

        public LogCategory LogCategory { get; set; }
    }
}
