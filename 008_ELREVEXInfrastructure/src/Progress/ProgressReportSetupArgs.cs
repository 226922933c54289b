/*
 * Bundles a cancellation token with a progress sink that receives ProgressReportArgs.
 */
using System;
using System.Threading;

namespace ELREVEX.Infrastructure.Progress;

public class ProgressReportSetupArgs
{
    public CancellationToken CancellationToken { get; set; }
    public IProgress<ProgressReportArgs> Progress { get; set; }
}
