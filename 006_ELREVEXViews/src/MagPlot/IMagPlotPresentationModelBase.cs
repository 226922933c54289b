/*
 * Shared contract of the mag plot models: survey, timelines, chunker, series list and selector,
 * readings, now-mode state, selection, scaling, hiding and deleting readings with undo, and target
 * and survey-line actions.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using ELREVEX.Infrastructure;
using ELREVEX.Model.Analysis;
using ELREVEX.Views.GPS.GeoPlot;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;


namespace ELREVEX.Views.MagPlot;

public interface IMagPlotPresentationModelBase
{
	IMagPlotView View { get; }
	ISurvey Survey { get; set; }
	/// <summary>
	/// Timeline and SurveyTimeline are two separate read-only timelines.
	/// </summary>
	ITimeline Timeline { get; }
	Chunker Chunker { get; set; }
	AnalysisSeriesList SeriesList { get; }
	bool? ShowGapMarkers { get; set; }
	bool? ShowGapLabels { get; set; }
	bool ShowTimelineSpan { get; set; }
	bool IgnoreSeriesSelection { get; }
	Views.SeriesSelector.ISeriesSelectorPresentationModel SeriesSelectorPresentationModel { get; set; }
	IViewSelectionModel ViewSelectionModel { get; set; }
	TimeSpan NowModeSelectionLimit { get; set; }
	IMag Mag { get; set; }
	IDataAccumulatorMagReading MagReadings { get; }
	List<MagReadingVO> Readings { get; }
	void UnsubscribeFromEvents ();
	bool IsNowMode { get; set; }
	IMagReadingsModel MagReadingsModel { get; set; }
	DateRange HighlitSelectionRange { get; set; }
	Visibility TargetAnalysisUiVisibility { get; set; }
	Visibility TargetMarkerUiVisibility { get; set; }
	ITimeline SurveyTimeline { get; }
	IMagGraphPresentationModel GraphPresentationModel { get; set; }
	ISeriesController SeriesController { get; set; }
	// methods
	void InitializeView ();
	void ShiftSelection (double dx);
	void OnSeriesChanged ();
	void Draw ();
	void DrawGraph ();
	void ShowCursorLine ();
	void HideCursorLine ();
	/// <summary>
	/// A TimeSpan argument selects the newSpan overload, and any numeric argument, including an
	/// int, selects the deltaScale overload.
	/// </summary>
	void ChangeTimeScale (TimeSpan newSpan);
	void ChangeTimeScale (double deltaScale);
	Cursor GetScrollCursor ();
	void NotifyPointSelectionChanged (double timelinePosition);
	void SelectPoint (double relativePosition);
	void SelectRange (double left, double right, double width);
	void EnterNowMode ();
	void ExitNowMode ();
	void GraphWidthChanged (double previousHeight, double newHeight);
	void GraphHeightChanged (double previousHeight, double newHeight);
	void UpdateGraph ();
	/// <summary>
	/// ReadingsDeleted and ReadingsUndeleted are plain EventHandler events, so subscribers receive
	/// only the sender and EventArgs.
	/// </summary>
	event EventHandler ReadingsDeleted;
	event EventHandler ReadingsUndeleted;
	void UndoDelete ();
	/// <summary>
	/// UnhideAll returns a bool, while UnhideSelected returns nothing.
	/// </summary>
	bool UnhideAll ();
	void UnhideSelected ();
	void DeleteSelected ();
	void AddTarget ();
	void AnalyzeSelected ();
	void AddSurveyLine ();
	void ZoomToSelected ();
	void ZoomToTimeScale (double proportion);
	void SelectAll ();
	/// <summary>
	/// Both left and right are out parameters, so every implementation must assign them before
	/// returning.
	/// </summary>
	void GetSelectionRange (double width, out double left, out double right);
}
