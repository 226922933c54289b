using System;

namespace ELREVEX.Infrastructure
{
    /// <summary>
    /// Extensions for Stopwatch to support mocks and Unit Testing.
    /// </summary>
    public interface IStopwatch
    {
        /// <summary>
        /// Gets the elapsed ticks.
        /// </summary>
        long ElapsedTicks { get; }

        /// <summary>
        /// Stops, resets, and starts the stopwatch.
        /// </summary>
        void Restart();

        /// <summary>
        /// Gets the elapsed.
        /// </summary>
        TimeSpan Elapsed { get; }
    }
}
