using System.ComponentModel;
using Prism.Events;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using Unity;

namespace ELREVEX.Communication.Import;

/// <summary>
/// Defines an importer for an ECDIS/UKOOA P189 NSIS 1-85 file that has target data.
/// </summary>
public sealed class TargetImporter : FileImporter<TargetVO>, ITargetImporter
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TargetImporter"/> class.
    /// </summary>
    /// <param name="container">The container.</param>
    /// <param name="eventAggregator">The event aggregator.</param>
    /// <param name="errorReporter">The error reporter test feed.</param>
    /// <param name="targetModel">The target model.</param>
    public TargetImporter(IUnityContainer container, IEventAggregator eventAggregator,
        IImportReporter errorReporter, ITarget targetModel)
        : base(container, eventAggregator, errorReporter)
    {
        // The cast gives null if the model does not implement IImportModel<TargetVO>.
        Model = targetModel as IImportModel<TargetVO>;
        BgWorker = new BackgroundWorker { WorkerSupportsCancellation = true, WorkerReportsProgress = true };

        // initialize the handles for returning info from the worker thread
        BgWorker.DoWork += bgw_DoWork;

        BgWorker.ProgressChanged += bgw_ProgressChanged;

        BgWorker.RunWorkerCompleted += bgw_RunWorkerCompleted;

        ProgressEvent = EventAggregator.GetEvent<FileImportProgressEvent>();

        ReportHeading = $"Target Import Report -- {DateTime.Now:yyyy.MMM.dd}  {DateTime.Now:HH:mm}\r\n";
        ObjectName = "Target";
    }

    /// <summary>
    /// Loads the object.
    /// </summary>
    /// <param name="fields">The fields.</param>
    /// <returns></returns>
    protected override TargetVO LoadObject(string[] fields)
    {
        // The fixed column order is name, target time, start, end, notes. The three times are
        // converted to UTC.
        return new TargetVO
        {
            Name = fields[0].CsvUnescape(),
            TargetTime = fields[1].ToUtc(),
            Start = fields[2].ToUtc(),
            End = fields[3].ToUtc(),
            Notes = fields[4].CsvUnescape()
        };
    }

    protected override string PrettyPrintObject(TargetVO targetVo)
    {
        return $" \"{targetVo.Name}\" at {targetVo.TargetTime:dd-MMM-yyyy HH:mm:ss.fff}";
    }
}
