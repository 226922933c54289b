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
/// Defines an importer for an ECDIS/UKOOA P189 NSIS 1-85 file that has survey line data.
/// </summary>
/// <remarks>
/// This is the only way to bring survey line information into the system.
/// </remarks>
public class SurveyLineImporter : FileImporter<SurveyLineVO>, ISurveyLineImporter
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SurveyLineImporter" /> class.
    /// </summary>
    /// <param name="container">The container.</param>
    /// <param name="eventAggregator">The event aggregator.</param>
    /// <param name="reporter">An error reporter test feed.</param>
    /// <param name="surveyLineModel">Inject the line model.</param>
    public SurveyLineImporter(IUnityContainer container, IEventAggregator eventAggregator,
        IImportReporter reporter, ISurveyLine surveyLineModel)
        : base(container, eventAggregator, reporter)
    {

        // The cast gives null if the model does not implement IImportModel<SurveyLineVO>.
        Model = surveyLineModel as IImportModel<SurveyLineVO>;
        // This replaces the worker built by the base. Handlers attached there stay on the old
        // instance.
        BgWorker = new BackgroundWorker {WorkerSupportsCancellation = true, WorkerReportsProgress = true};

        // initialize the handles for returning info from the worker thread
        BgWorker.DoWork += bgw_DoWork;
        BgWorker.RunWorkerCompleted += bgw_RunWorkerCompleted;
        BgWorker.ProgressChanged += bgw_ProgressChanged;
        ProgressEvent = EventAggregator.GetEvent<FileImportProgressEvent>();

        ObjectName = "SurveyLine";

        ReportHeading = $"SurveyLine Import Report -- {DateTime.Now:dd-MMM-yyyy}  {DateTime.Now:HH:mm}\r\n";
    }

    /// <summary>
    /// Loads the object.
    /// </summary>
    /// <param name="fields">The fields.</param>
    /// <returns></returns>
    protected override SurveyLineVO LoadObject(string[] fields)
    {

        // The fixed column order is: 0 name, 1 start time, 2 end time, 3 to 7 start
        // lat/lon/zone/easting/northing, 8 to 12 the same for the end. A missing column throws.
        var start = new GeoPoint(
            double.Parse(fields[3]),
            double.Parse(fields[4]),
            fields[5].CsvUnescape(),
            double.Parse(fields[6]),
            double.Parse(fields[7]));

        var end = new GeoPoint(
            double.Parse(fields[8]),
            double.Parse(fields[9]),
            fields[10].CsvUnescape(),
            double.Parse(fields[11]),
            double.Parse(fields[12]));


        return new SurveyLineVO(
            -1,
            fields[0].CsvUnescape(),
            fields[1].ToUtc(),
            fields[2].ToUtc())
                   {
                       StartPosition = start,
                       EndPosition = end
                   };
    }

    protected override string PrettyPrintObject(SurveyLineVO surveyLineVo)
    {
        return $" \"{surveyLineVo.LineName}\" at {surveyLineVo.Start:dd-MMM-yyyy HH:mm:ss.fff}";
    }

    /// <summary>
    /// Reports a list of lines not saved due to being overlaps.
    /// </summary>
    /// <param name="unsaved">The unsaved lines.</param>
    protected override void ReportUnsaved(List<SurveyLineVO> unsaved)
    {
        foreach (var vo in unsaved)
        {
            // Every unsaved line is treated as an overlap with a line already in the model.
            Reporter.ReportLineError("Overlapping line: " + PrettyPrintObject(vo) + " not saved");
        }
    }
}
