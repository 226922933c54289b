/*
 * Exports either one survey line to a file, optionally appending to it, or a whole list of survey
 * lines to one path.
 */
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Model.Export;

public interface ISurveyLineExporter
{
    bool Export(SurveyLineVO surveyLine, string filePath, bool appendToFile);
    void Export(List<SurveyLineVO> surveyLines, string filepath);
}
