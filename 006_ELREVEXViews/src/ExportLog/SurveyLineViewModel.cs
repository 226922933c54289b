/*
 * Wraps a SurveyLineVO for an export-log list, copying its name and time range into properties and
 * adding an observable selection flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ELREVEX.Infrastructure.VO;
using System;

namespace ELREVEX.Views.ExportLog;

public partial class SurveyLineViewModel : ObservableObject
{
    public readonly SurveyLineVO SurveyLine;

    /// <summary>
    /// The toolkit source generator turns this field into an IsSelected property that raises change
    /// notifications; LineName, Start and End raise none.
    /// </summary>
    [ObservableProperty]
    private bool _isSelected;

    public string LineName { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }

    public SurveyLineViewModel(SurveyLineVO surveyLine)
    {
        SurveyLine = surveyLine;
        
        // The values are copied once, so later changes to the VO do not show here, and a null
        // surveyLine throws at this line.
        LineName = SurveyLine.LineName;
        Start = SurveyLine.Start;
        End = SurveyLine.End;
    }
}
