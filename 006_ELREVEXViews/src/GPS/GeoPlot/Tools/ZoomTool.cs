/*
 * Zooms the plot to a dragged rectangle. When a drag of more than 5 pixels ends, both ends are
 * converted to geographic points. The projection's origin is set to the drag start, the projection
 * is fitted to the bounds at the plot's size, and the plot is redrawn. Shift drags and short drags
 * only do the base drag handling.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;

namespace ELREVEX.Views.GPS.GeoPlot.Tools;

public class ZoomTool : GeoPlotTool, IGeoPlotTool
{

	public ZoomTool(IGeoPlotMultiToolClient view, IGeoPlotPresentationModel model) : base(view, model)
	{
		Avatar = new ZoomControl();
		Avatar.SetBinding(UIElement.RenderTransformProperty, View.RotationTransformBinding);
		ToolLayer.IsHitTestVisible = false;
		DefaultCursor = Cursors.Cross;
	}

	protected override void StopDragging(Point pos)
	{
		if (View.StartDragPosition.DistanceSquared(pos) > 25)
		{
			// A Shift drag ends like a normal drag but leaves the zoom unchanged.
			if (Keyboard.Modifiers == ModifierKeys.Shift)
			{
				base.StopDragging(pos);
				return;
			}

			var geo1 = Model.Projection.ToGeoPoint(pos);
			// geo2 is the drag start, and it becomes the new projection origin below.
			var geo2 = Model.Projection.ToGeoPoint(View.StartDragPosition);

			var newBounds = new GeoBounds(geo2, geo1);
			if (Model.Projection is ProjectionUtm projUtm)
			{
				newBounds.UtmZone = projUtm.Zone;
			}

			// Called before the projection changes, so the base drag handling still sees the old
			// projection.
			base.StopDragging(pos);

			Model.Projection.Origin = geo2;
			Model.Projection.SetFromBounds(newBounds, Model.View.PlotWidth, Model.View.PlotHeight, true);
			Model.RefreshAndDraw();
			DestroyOutline();
		}
		else
		{
			base.StopDragging(pos);
		}
	}
}
