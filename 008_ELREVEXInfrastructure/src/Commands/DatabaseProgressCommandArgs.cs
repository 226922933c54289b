/*
 * Adds an optional database name to the inherited progress-report setup.
 */
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Progress;

namespace ELREVEX.Infrastructure.Commands
{
    public class DatabaseProgressCommandArgs : ProgressReportSetupArgs
    {
        public string? DatabaseName { get; set; }
    }
}
