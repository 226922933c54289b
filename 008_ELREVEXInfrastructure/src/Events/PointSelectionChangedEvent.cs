/*
 * Prism event and payload describing a selected span by reading indexes and times. There are two
 * forms: a single instant, or an explicit index and time range.
 */
using Prism.Events;
using System;

namespace ELREVEX.Infrastructure.Events
{
    public class PointSelectionChangedEvent : PubSubEvent<PointSelectionChangedEventArgs> { }

    public class PointSelectionChangedEventArgs
    {
        public int StartReadingIndex;
        public int EndReadingIndex;
        public DateTime StartTime;
        public DateTime EndTime;
        public object Sender;
        /// <summary>
        /// Single-instant form: both indexes are set to -1 to mean none were given, and StartTime
        /// equals EndTime.
        /// </summary>
        public PointSelectionChangedEventArgs(object sender, DateTime theTime)
        {
            Sender = sender;
            StartReadingIndex = -1; EndReadingIndex = -1; StartTime = theTime; EndTime = theTime;
        }
        /// <summary>
        /// Range form: both indexes and both times come from the caller unchecked, so start after
        /// end is not rejected.
        /// </summary>
        public PointSelectionChangedEventArgs(object sender, int startIndex, int endIndex, DateTime startTime, DateTime endTime)
        {
            Sender = sender;
            StartReadingIndex = startIndex;
            EndReadingIndex = endIndex;
            StartTime = startTime;
            EndTime = endTime;
        }
    }
}
