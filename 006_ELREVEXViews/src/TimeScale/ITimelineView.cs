/*
 * View contract for a timeline, drawn from Start to End at a set resolution over a WPF background
 * brush.
 */
using System;
using System.Windows.Media;

namespace ELREVEX.Views.TimeScale;

public interface ITimelineView
{
    ITimelineViewPresentationModel Model { get; set; }
    DateTime Start { get; set; }
    DateTime End { get; set; }
    double Resolution { get; set; }
    Brush TimeScaleBackground { get; set; }

    void Draw();
    void Clear();
}
