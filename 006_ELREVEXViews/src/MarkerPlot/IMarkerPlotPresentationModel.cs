/*
 * Marker plot model contract: timeline, view and selection, display flags and sizes, drawing,
 * temporary and permanent markers, survey line creation, and point selection notices.
 */
using System;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Views.Shared;

namespace ELREVEX.Views.MarkerPlot;

public interface IMarkerPlotPresentationModel
{
	IMarkerPlotView View { get; set; }
	IViewSelectionModel ViewSelectionModel { get; set; }
	ITimeline Timeline { get; set; }
	bool ShowLineMarkers { get; set; }
	bool ShowMarkers { get; set; }
	double FlagSize { get; set; }
	double MarkerHeight { get; set; }
	bool ShowTargets { get; set; }
	void Draw ();
	MarkerControl DrawTempMarker (DateTime time);
	/// <summary>
	/// AddMarker returns a MarkerVO, while DrawTempMarker returns a MarkerControl.
	/// </summary>
	MarkerVO AddMarker(double relativePosition, bool instantAdd);
	void DisableDrawing ();
	void EnableDrawing ();
	void CreateNewSurveyLine ();
	void NotifyPointSelectionChanged (double position);
}
