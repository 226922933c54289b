/*
 * Cuts plot lines along a dragged segment from the drag start to the release point, using a
 * survey-line cursor and no avatar.
 */
using System.Windows;
using System.Windows.Input;
using ELREVEX.Infrastructure.ExtensionMethods;

namespace ELREVEX.Views.GPS.GeoPlot;

/// <summary>
/// A tool for cutting lines.
/// </summary>
// ReSharper disable once UnusedMember.Global
public class LineCuttingTool : GeoPlotTool
{
	protected override void StopDragging(Point pos)
	{
		base.StopDragging(pos);

		if (Outline == null)
		{
			return;
		}

		// Releases within 5 pixels of the start do not cut anything. For example, an offset of
		// (3,4) gives exactly 25, which is not greater than 25.
		if (View.StartDragPosition.DistanceSquared(pos) > 25)
		{
			var start = View.StartDragPosition;

			View.SetCursor(Cursors.Wait);
			Model.CutLines(Outline, start, pos);
		}

		// Runs whether or not a cut happened.
		View.SetCursor(Cursors.Arrow);
		DestroyOutline();
	}

	public LineCuttingTool(IGeoPlotMultiToolClient view, IGeoPlotPresentationModel model) : base(view, model)
	{
		DefaultCursor = Utilities.CursorUtilities.CreateCursor("/Views;component/Shared/Cursors/SurveyLine.cur");
		Avatar = null;
	}
}
