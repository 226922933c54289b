/*
 * Mag plot view contract with its layer panels, the timeline span and its limit display, shadow
 * toggles, and now-mode entry and exit.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ELREVEX.Views.MagPlot;

public interface IMagPlotView
{
	IMagPlotPresentationModelBase Model { get; set; }
	Panel TimeScaleLayer { get; }
	Panel GapMarkerLayer { get; }
	Panel MarkerLayer { get; }
	Panel PlotLayer { get; }
	Panel ControlLayer { get; }
	TimeSpan TimelineSpan { get; }
	void SetTimelineSpan (TimeSpan newSpan);
	void ShowTimelineLimit (TimeSpan limit);
	void ShowTimelineSpan ();
	void HideTimelineSpan ();
	/// <summary>
	/// ViewLoaded is a settable property, not an event, so assigning it with = replaces any handler
	/// it already holds.
	/// </summary>
	EventHandler ViewLoaded { get; set; }
	Panel MissingDataHighlightLayer { get; }
	void Update ();
	void HideShadows ();
	void ShowShadows ();
	void EnterNowMode ();
	void ExitNowMode ();
}
