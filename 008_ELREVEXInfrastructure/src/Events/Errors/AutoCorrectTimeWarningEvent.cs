/*
 * A Prism event that reuses ReadingTimeErrorEventArgs for time auto-correction warnings.
 */
using Prism.Events;

namespace ELREVEX.Infrastructure.Events.Errors
{
    public class AutoCorrectTimeWarningEvent : PubSubEvent<ReadingTimeErrorEventArgs> { }
}
