/*
 * Central geo plot contract that gathers the view, control panel, data sources (mag, GPS, survey,
 * markers, guide lines, targets, layback), two caches and display toggles. It also declares the
 * operations that tools call: navigation, ruler, new-line drawing, marker placement, undo and
 * surface plots.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using Prism.Commands;

namespace ELREVEX.Views.GPS.GeoPlot;

/// <summary>
/// Callers holding this object as IProjectionContext see only the Projection getter, while code
/// typed to this interface can also replace the projection.
/// </summary>
public interface IGeoPlotFileModel : IProjectionContext
{
	IGeoPlotView View { get; set; }
	IGeoPlotControlPanelView ControlPanelView { get; set; }
	IViewSelectionModel ViewSelectionModel { get; set; }
	IMag Mag { get; set; }
	IProjection Projection { get; set; }
	IMarker Marker { get; set; }
	IMarkerGroup MarkerGroup { get; set; }
	ISurveyLine SurveyLine { get; }
	ISurvey Survey { get; }
	List<MarkerVO> MarkerList { get; }
	IGeoPlotCache Cache { get; set; }
	bool IsCacheValid { get; set; }
	GeoBounds PlotBounds { get; }
	bool IsNowMode { get; set; }
	/// <summary>
	/// The Show* toggles are nullable booleans, so each can be true, false or null, which is the
	/// same type as WPF CheckBox.IsChecked.
	/// </summary>
	bool? ShowGrid { get; set; }
	List<GeoPlotPoint> CableGeoPlotPoints { get; }
	List<GuideLineVO> GuideLines { get; }
	IGPS BoatGps { get; set; }
	IGPSBase Gps { get; set; }
	IFishGPS FishGps { get; set; }
	bool HasInternalGPS { get; set; }
	IGeoPlotCache SecondaryCache { get; set; }
	bool IsDrawingEnabled { get; set; }
	bool? ShowLineMarkers { get; set; }
	bool? ShowSelectedPointCursor { get; set; }
	bool? ShowSelectedRange { get; set; }
	bool? ShowGPSPath { get; set; }
	bool? ShowMagPath { get; set; }
	bool? ShowBoat { get; set; }
	bool? ShowMag { get; set; }
	bool? ShowCable { get; set; }
	bool? ShowMarkers { get; set; }
	GeoPoint SelectedGeoPoint { get; set; }
	TimeSpan GpsLag { get; set; }
	bool IsNumb { get; set; }
	double RulerDistance { get; set; }
	IGuideLine GuideLine { get; set; }
	bool IsUtmMode { get; set; }
	IGeoCalculator GeoCalculator { get; set; }
	bool IsCreatingNewLine { get; set; }
	bool IsDraggingNewLine { get; set; }
	bool? ShowGuideLines { get; set; }
	ITarget Target { get; set; }
	bool? ShowTargets { get; set; }
	void ValidateCache ();
	void RefreshAndDraw ();
	void RefreshCacheWithWholeSurvey ();
	void RaisePointSelectionChangedEvent (PointSelectionChangedEventArgs args);
	MarkerVO SelectMarkerAtTime (DateTime dt);
	void EnableDrawing ();
	void DisableDrawing ();
	void UpdateRulerMeasurement (Point start, Point end);
	/// <summary>
	/// New-line creation is split into start, cancel and finish calls that take plot Points, and
	/// IsCreatingNewLine and IsDraggingNewLine are kept as separate flags.
	/// </summary>
	void StartNewLine (Point currentPoint);
	void CancelNewLine ();
	void FinishNewLine (Point position);
	void LineHighlightToPoint (Point point);
	void CaptureMouse ();
	void ReleaseMouseCapture ();
	/// <summary>
	/// Goto is overloaded by target: a time, a plot Point, or a GeoPoint, which are the two
	/// coordinate kinds that IProjection converts between.
	/// </summary>
	void Goto (DateTime time);
	void Goto (Point point);
	void Goto (GeoPoint point);
	/// <summary>
	/// instantAdd defaults to false, so a call that passes only the hit point passes false.
	/// </summary>
	void AddMarkerNearPoint (Point pointHit, bool instantAdd = false);
	void InstantAddMarkerAtTime (DateTime dt);
	void SelectTool (int selectedIndex);
	void PushUndoCommand (CompositeCommand cmd, object param);
	void Undo ();
	bool? IsFieldSurfacePlotVisibilityDesired { get; set; }
	bool? IsGradientSurfacePlotVisibilityDesired { get; set; }
	Visibility SurfacePlotUiVisibility { get; set; }
	ILayback Layback { get; set; }
	/// <summary>
	/// The compiler picks one of four CreateSurfacePlot overloads by argument type: an image type,
	/// SurfacePlotArgs, a GeoBounds region, or no argument.
	/// </summary>
	void CreateSurfacePlot(GeoImageType imageType);
	void CreateSurfacePlot(SurfacePlotArgs area);
	void CreateSurfacePlot(GeoBounds region);
	void CreateSurfacePlot ();
	void ExportMap ();
}
