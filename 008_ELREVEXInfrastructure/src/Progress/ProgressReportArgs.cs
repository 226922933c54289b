/*
 * Carries progress state (text, counts, percent, completion and cancellation) for IProgress
 * reporting, and can be built from SMO percent-complete events.
 */
using Microsoft.SqlServer.Management.Smo;

namespace ELREVEX.Infrastructure.Progress;

public class ProgressReportArgs
{
    /// <summary>
    /// A shared mutable instance: setting any property on it changes what every user of Cancel
    /// sees.
    /// </summary>
    public static ProgressReportArgs Cancel = new ProgressReportArgs()
    {
        Cancelled = true
    };

    private bool _cancelled;

    public ProgressReportArgs()
    {
    }
    public ProgressReportArgs(PercentCompleteEventArgs args)
    {
        // Only Message and Percent are copied; every other property keeps its default.
        Message = args.Message;
        Percent = args.Percent;
    }

    public string Title { get; set; }
    public string Message { get; set; }
    public string Description { get; set; }
    public int Count { get; set; }
    public int Total { get; set; }
    public double Percent { get; set; }
    public bool IsIndeterminate { get; set; }

    public bool Cancelled
    {
        get => _cancelled;
        set => _cancelled = value;
    }

    public bool Completed { get; set; }
}
