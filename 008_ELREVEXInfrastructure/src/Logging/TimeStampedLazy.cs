/*
 * Pairs a Lazy with the UTC time the wrapper was built, so Initialized records construction, not
 * when Value first runs the factory.
 */
using System;

namespace ELREVEX.Infrastructure.Logging
{
    public class TimeStampedLazy<T>
    {
        Lazy<T> _lazy;

        public DateTime Initialized { get; }

        public TimeStampedLazy(Func<T> valueFactory)
        {
            Initialized = DateTime.UtcNow;
            _lazy = new Lazy<T>(valueFactory);
        }

        public T Value => _lazy.Value;
        public bool IsValueCreated => _lazy.IsValueCreated;
    }
}
