/*
 * A Prism event carrying a ProgressReportArgs payload for database progress.
 */
using ELREVEX.Infrastructure.Progress;
using Prism.Events;

namespace ELREVEX.Infrastructure.Events.Database
{
    public class DatabaseProgressEvent : PubSubEvent<ProgressReportArgs> {}
}
