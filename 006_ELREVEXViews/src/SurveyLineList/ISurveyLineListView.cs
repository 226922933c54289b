/*
 * View contract for the survey line list, letting the model select a line.
 */
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Views.SurveyLineList;

public interface ISurveyLineListView
{
    ISurveyLineListPresentationModel Model { get; set; }
    void SelectLine(SurveyLineVO line);
}
