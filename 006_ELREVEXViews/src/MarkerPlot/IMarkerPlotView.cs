/*
 * Marker plot view contract: a MarkerCanvas holder and render calls that place markers, targets
 * and survey line markers at a relative position, plus ClearMarkers.
 */
using System.Windows;
using ELREVEX.Infrastructure;
using System.Windows.Controls;
using ELREVEX.Infrastructure.VO;
using Point = System.Windows.Point;

namespace ELREVEX.Views.MarkerPlot;

public interface IMarkerPlotView
{
	IMarkerPlotPresentationModel Model { get; set; }
	ELREVEX.Views.Shared.MarkerCanvas MarkerHolder { get; }
	ELREVEX.Views.Shared.MarkerControl RenderMarker(MarkerVO marker, double relativePosition);
	ELREVEX.Views.Shared.TargetMarkerControl RenderTarget(TargetVO target, double relativePosition);
	void RenderLineMarker(SurveyLineVO surveyLine, double relativePosition, bool isStart);
	void ClearMarkers();
}
