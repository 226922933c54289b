/*
 * Declares the survey-line store, a list of line records with add, edit and delete for single
 * lines or batches. It also covers cloning, sorting by a SurveyLine sort order, bounds over all or
 * given lines, and a suggested next line number.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;
using System.Collections.ObjectModel;

namespace ELREVEX.Model;
public interface ISurveyLine
{
    DateTime EndDateTime { get; set; }
    String LineName { get; set; }
    DateTime StartDateTime { get; set; }
    Int32 SurveyLineID { get; set; }
    List<SurveyLineVO> SurveyLines { get; }
    Boolean Add(SurveyLineVO surveyLine);
    void Delete(SurveyLineVO surveyLine);
    void Edit(SurveyLineVO surveyLine);
    ObservableCollection<SurveyLineVO> GetSurveyLinesAsCollection(SurveyLine.SortOrder order);
    void Load();
    void RegisterSurveyLineCommands();
    List<SurveyLineVO> CloneSurveyLines();
    GeoBounds GetBounds(List<SurveyLineVO> surveyLineList);
    GeoBounds GetBounds();
    Int32 SuggestedNewLineNumber();
    void Add(List<SurveyLineVO> slList);
    /// <summary>
    /// The list is passed by ref, so an implementation may replace the caller's list reference
    /// rather than only reorder it.
    /// </summary>
    void SortLines(ref List<SurveyLineVO> theList, SurveyLine.SortOrder order);
    void Edit(List<SurveyLineVO> lines);
    void MultiDelete(List<SurveyLineVO> surveyLines);
}
