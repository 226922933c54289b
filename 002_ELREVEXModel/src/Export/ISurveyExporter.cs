/*
 * Survey exporter contract: the options and cancel callback are settable, Export takes a series
 * controller, and Cancel is a separate call.
 */
namespace ELREVEX.Model.Export;

public interface ISurveyExporter
{
    SurveyExportOptions Options { get; set; }
    Func<bool>? CheckIfCancelRequested { get; set; }

    bool Export(ISeriesController seriesController);

    void Cancel();
}
