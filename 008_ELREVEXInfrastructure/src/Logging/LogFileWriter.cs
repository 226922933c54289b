using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;

namespace ELREVEX.Infrastructure.Logging
{
    /// <summary>
    /// Queues text and appends it to FilePath on a background task, so callers never wait on the
    /// disk. The file is opened on the first line written.
    /// </summary>
    public abstract class LogFileWriter : ILogFileWriter
    {
        private readonly BlockingCollection<string> _queue = new BlockingCollection<string>();
        private readonly Task _writerTask;

        protected LogFileWriter(string filePath)
        {
            FilePath = filePath;
            _writerTask = Task.Factory.StartNew(WriteQueue, TaskCreationOptions.LongRunning);
        }

        public string FilePath { get; }

        public void Enqueue(string line)
        {
            if (!_queue.IsAddingCompleted)
            {
                try
                {
                    _queue.Add(line);
                }
                catch (InvalidOperationException)
                {
                    // Cancelled meanwhile; the line is dropped.
                }
            }
        }

        /// <summary>
        /// Stops taking lines and writes out what is queued.
        /// </summary>
        public void Cancel()
        {
            _queue.CompleteAdding();
            _writerTask.Wait(TimeSpan.FromSeconds(5));
        }

        /// <summary>
        /// The base name the log file path is built from: the file name without its "_yyyy-MM-dd.log" ending.
        /// </summary>
        public virtual string DefaultFilePrefix()
        {
            var name = Path.GetFileNameWithoutExtension(FilePath);
            var dateSeparator = name.LastIndexOf('_');
            return dateSeparator > 0 ? name.Substring(0, dateSeparator) : name;
        }

        private void WriteQueue()
        {
            StreamWriter writer = null;
            try
            {
                foreach (var line in _queue.GetConsumingEnumerable())
                {
                    try
                    {
                        if (writer == null)
                        {
                            var folder = Path.GetDirectoryName(FilePath);
                            if (!string.IsNullOrEmpty(folder))
                                Directory.CreateDirectory(folder);
                            writer = new StreamWriter(new FileStream(FilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
                        }

                        writer.Write(line);
                        if (_queue.Count == 0)
                            writer.Flush();
                    }
                    catch (IOException)
                    {
                        // The log must never stop the program; the line is lost.
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }
            }
            finally
            {
                writer?.Dispose();
            }
        }
    }
}
