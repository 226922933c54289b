/*
 * Carries the current layback change for a recalculation, plus inherited progress reporting.
 */
using ELREVEX.Infrastructure.Progress;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Infrastructure.Commands;
public class RecalcLaybackCommandArgs : ProgressReportSetupArgs
{
    public LaybackChangeVO CurrentLayback { get; set; } = null!;
}
