/*
 * Creates a surface plot over a rectangle dragged on the plot. The avatar is bound to the view's
 * rotation transform. When a drag of more than 5 pixels ends with no modifier held, both corners
 * are converted to geographic points and joined into GeoBounds. A UTM zone is picked for the
 * bounds, and the model is asked to build the plot.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;

namespace ELREVEX.Views.GPS.GeoPlot.Tools;

public class SurfacePlotTool : GeoPlotTool, IGeoPlotTool {

	public SurfacePlotTool(IGeoPlotMultiToolClient view, IGeoPlotPresentationModel model) : base(view, model)
	{
		Avatar = new SurfacePlotControl();
		Avatar.SetBinding(UIElement.RenderTransformProperty, View.RotationTransformBinding);
		ToolLayer.IsHitTestVisible = false;
		DefaultCursor = Cursors.Cross;
	}

	protected override void StopDragging(Point pos)
	{
		// The plot is built before base.StopDragging, and the base call runs whether or not a plot
		// was made.
		if (View.StartDragPosition.DistanceSquared(pos) > 25 && Keyboard.Modifiers == ModifierKeys.None)
		{
			HideAvatar();
			Plot(View.StartDragPosition, pos);
			DestroyOutline();
		}

		base.StopDragging(pos);
	}

	private void Plot(Point pos1, Point pos2)
	{
		var geo1 = Model.Projection.ToGeoPoint(pos1);
		var geo2 = Model.Projection.ToGeoPoint(pos2);
		var plotBounds = new GeoBounds(geo1, geo2);
		plotBounds.UtmZone = GetBestZone(Model.Survey, Model.Projection, plotBounds);
		Model.CreateSurfacePlot(plotBounds);
	}

	private static int GetBestZone(ISurvey survey, IProjection projection, GeoBounds area)
	{
		var proj = projection as ProjectionUtm;
		// Zone priority is the survey's own zone, then the projection's zone if it is UTM, then
		// the zone of the area's north-west corner. For example, a survey with no zone on a
		// non-UTM projection uses NorthWest.Zone.
		return survey.UtmZone ?? proj?.Zone ?? area.NorthWest.Zone;
	}
}
