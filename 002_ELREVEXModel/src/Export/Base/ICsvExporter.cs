/*
 * Contract for a CSV export: it takes survey export options and returns a bool result.
 */
namespace ELREVEX.Model.Export.Base;

public interface ICsvExporter
{
    bool Export(SurveyExportOptions options);
}
