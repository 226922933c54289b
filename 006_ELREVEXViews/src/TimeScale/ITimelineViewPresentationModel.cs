/*
 * Contract for the timeline model, which holds the timeline, the redraw interval and the display
 * flags, and can suspend and resume drawing.
 */
using System;
using ELREVEX.Infrastructure;

namespace ELREVEX.Views.TimeScale;

public interface ITimelineViewPresentationModel
{
    ITimelineView View { get; set; }
    ITimeline Timeline { get; set; }
    TimeSpan RedrawInterval { get; set; }

    /// <summary>
    /// TimelineChanged is a settable property rather than an event, so it is assigned rather than
    /// subscribed to with +=.
    /// </summary>
    EventHandler TimelineChanged { get; set; }
    bool ShowGaps { get; set; }
    bool ShowGapLabels { get; set; }
    bool ShowTime { get; set; }
    void Draw();
    void DisableDrawing();
    void EnableDrawing();
}
