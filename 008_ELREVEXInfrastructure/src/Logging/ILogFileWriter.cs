namespace ELREVEX.Infrastructure.Logging
{
    /// <summary>
    /// Interface defines a Log file channel
    /// </summary>
    public interface ILogFileWriter
    {
        /// <summary>
        /// Gets the global full file path.
        /// </summary>
        string FilePath { get; }

        /// <summary>
        /// Put a line into the log file queue.
        /// </summary>
        /// <param name="line"></param>
        void Enqueue(string line);

        /// <summary>
        /// Must be called before the underlying logger is disposed - which happens on app shutdown.
        /// </summary>
        void Cancel();

        /// <summary>
        /// File name prefix used when no path has been set.
        /// </summary>
        string DefaultFilePrefix();
    }
}
