/*
 * Contract for the survey line list model, holding SurveyLineVO rows in a sort order and offering
 * selection, export, adding, numbering and splitting.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using static ELREVEX.Model.SurveyLine;

namespace ELREVEX.Views.SurveyLineList;

public interface ISurveyLineListPresentationModel
{
    ISurveyLineListView View { get; set; }
    ObservableCollection<SurveyLineVO> SurveyLines { get; set; }
    SortOrder SortOrder { get; set; }
    ISurveyLine SurveyLineModel { get; set; }
    void Refresh();
    void SelectLine(SurveyLineVO line);
    void ExportSurveyLines(List<SurveyLineVO> lines);
    void Add(SurveyLineVO vo);
    /// <summary>
    /// Numbering uses the given lines, a text prefix and a starting integer.
    /// </summary>
    void NumberSurveyLines(List<SurveyLineVO> toList, string prefix, int start);
    /// <summary>
    /// The line to split may be null.
    /// </summary>
    void SplitSelectedLine(SurveyLineVO? surveyLine);
}
