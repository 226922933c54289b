using System.IO;

namespace ELREVEX.Infrastructure.Logging
{
    /// <summary>
    /// Log file of one LogCategory kept for the whole session: it is not rolled over at midnight.
    /// </summary>
    public class SessionLogFileWriter : LogFileWriter, ICategoryLogFileWriter
    {
        public SessionLogFileWriter(string filePath, LogCategory logCategory) : base(filePath)
        {
            LogCategory = logCategory;
        }

        public LogCategory LogCategory { get; set; }

        /// <summary>
        /// The whole file name, date included, so a rollover never finds a daily path to replace.
        /// </summary>
        public override string DefaultFilePrefix() => Path.GetFileNameWithoutExtension(FilePath);
    }
}
