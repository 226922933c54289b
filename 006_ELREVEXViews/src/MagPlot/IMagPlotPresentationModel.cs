/*
 * Extends the base mag plot model with survey line creation, adding markers at a timeline
 * position, and a marker plot model.
 */
using System.Windows;
using ELREVEX.Views.MarkerPlot;

namespace ELREVEX.Views.MagPlot;

public interface IMagPlotPresentationModel : IMagPlotPresentationModelBase
{
	void CreateNewSurveyLine ();
	void AddMarkerAtTimelinePosition (double relativePositionHit, bool instantAdd);
	IMarkerPlotPresentationModel MarkerPlotPresentationModel { get; set; }
}
