/*
 * Contract for the overview presentation model. It keeps a two-way link with its IOverviewView and
 * holds the survey, the timeline, a now selection model and a review selection model. Its calls
 * change, shift or point-select the selection using double positions.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Model;
using ELREVEX.Views.TimeScale;

namespace ELREVEX.Views.Overview;

public interface IOverviewPresentationModel
{
    IOverviewView View { get; set; }
    ISurvey Survey { get; set; }
    ITimelineViewPresentationModel TimelineViewPresentationModel { get; }
    ITimeline Timeline { get; }
    void ChangeSelection(double relStartPosition, double relEndPostiion);
    void SelectPoint(double position);
    void InitializeView(IViewSelectionModel nowViewSelectionModel);
    void ShiftSelection(double relEndPosition);
    IViewSelectionModel NowViewSelectionModel { get; set; }
    IViewSelectionModel ViewSelectionModel { get; set; }
    /// <summary>
    /// Each nullable toggle can be true, false, or null for an unset third state.
    /// </summary>
    bool? ShowGaps { get; set; }
    bool? ShowGapMarkers { get; set; }
    bool? ShowGapLabels { get; set; }
    bool? ShowMarkers { get; set; }
    bool? ShowLineMarkers { get; set; }
    IMag Mag { get; set; }
    bool ShowTargets { get; set; }
}
