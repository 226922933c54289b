/*
 * Prism event and payload describing a plot selection as a start and end time. An untyped sender
 * and scope let subscribers filter by origin.
 */
using Prism.Events;
using System;

namespace ELREVEX.Infrastructure.Events
{
    public class PlotSelectionChangedEvent : PubSubEvent<PlotSelectionChangedEventArgs> { }

    public class PlotSelectionChangedEventArgs
    {
        public DateTime EndTime;
        public object Scope;
        public object Sender;
        public DateTime StartTime;
        /// <summary>
        /// Argument order (sender, start, end, scope) differs from the field order, so positional
        /// callers must follow this signature.
        /// </summary>
        public PlotSelectionChangedEventArgs(object sender, DateTime startTime, DateTime endTime, object scope)
        {
            Scope = scope;
            Sender = sender;
            StartTime = startTime;
            EndTime = endTime;
        }
    }
}
