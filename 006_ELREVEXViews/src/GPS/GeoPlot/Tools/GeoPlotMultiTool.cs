/*
 * This is the default plot tool, and it reads the current keyboard modifiers on every event. A
 * plain click goes to the clicked point. A Ctrl click adds a marker. An Alt drag or release passes
 * line drawing to a new SurveyLineTool. A plain drag pans the plot when
 * View.StartedDragFarFromMagPath is true. The keys L, Space and Escape start or finish lines, add
 * markers and cancel lines. mouseDownPosition is set on the left press and read on release to tell
 * a click from a drag. Every handler ends with UpdateCursor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ELREVEX.Infrastructure;
using ELREVEX.Views.Utilities;

namespace ELREVEX.Views.GPS.GeoPlot.Tools;

public class GeoPlotMultiTool : GeoPlotTool, IGeoPlotTool
{

	/// <summary>
	/// Stored in ToolLayer coordinates so it can be compared with the release position in the same
	/// space.
	/// </summary>
	private Point mouseDownPosition;

	public GeoPlotMultiTool(IGeoPlotMultiToolClient view, IGeoPlotPresentationModel model) : base(view, model)
	{
		View = view;
		Model = model;
		
		// The overlay is emptied and excluded from hit testing, so mouse events reach the control
		// layer underneath.
		View.ToolLayer.Children.Clear();
		View.ToolLayer.IsHitTestVisible = false;
		
		Avatar = new LocationControl();

		ToolLayer.IsHitTestVisible = false;
		DefaultCursor = Cursors.Cross;
	}

    public override void ControlLayer_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
    {
		UpdateCursor();
    }

    public override void ControlLayer_PreviewKeyDown(object sender, KeyEventArgs e)
    {
		UpdateCursor();

    }

    public override void ControlLayer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
		UpdateCursor();
    }



	public override void ControlLayer_MouseEnter(object sender, MouseEventArgs e)
	{
		base.ControlLayer_MouseEnter(sender, e);
		UpdateCursor();
	}

	public override void ControlLayer_PreviewMouseDown(object sender, MouseButtonEventArgs e)
	{
		base.ControlLayer_PreviewMouseDown(sender, e);
		// Only a left press records the position. The avatar appears only when no modifier key is
		// held.
		if (e is {ChangedButton : MouseButton.Left, ButtonState: MouseButtonState.Pressed})
		{
			mouseDownPosition = e.GetPosition(ToolLayer);
			if (Keyboard.Modifiers == ModifierKeys.None)
			{
				ShowAvatar();
			}
		}

		UpdateCursor();
	}

	public override void ControlLayer_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
	{
		// If we moved appreciably, we were dragging
		var mouseMoved = (e.GetPosition(ToolLayer) - mouseDownPosition).LengthSquared > 25;

		if (View.IsDraggingPlot)
		{
			View.IsDraggingPlot = false;
		}

		// Any case not matched below, such as a Ctrl double-click or a Shift click, only ends plot
		// dragging, cancels a dragged line and hides the avatar.
		if (Keyboard.Modifiers == ModifierKeys.Control && e.ClickCount == 1 && !View.StartedDragFarFromMagPath)
		{
			Model.AddMarkerNearPoint(View.CurrentPoint, false);
		}
		else if (Keyboard.Modifiers == ModifierKeys.Control && e.ClickCount == 1 && View.StartedDragFarFromMagPath)
		{
			Model.AddGeoMarkerNearPoint(View.CurrentPoint, false);
		}
		else if (e.ClickCount == 1 && Keyboard.Modifiers == ModifierKeys.None)
		{
			// Release (13,14) after a press at (10,10): the squared length is 25, which is not
			// greater than 25, so this counts as a click and calls Goto.
			if (!mouseMoved)
			{
				// Was a click, go to the line
				Model.Goto(View.CurrentPoint);
			}
		}
		else if (Keyboard.Modifiers == ModifierKeys.Alt)
		{
			// Let the other tool handle the ending of a line
			new SurveyLineTool(View, Model).ControlLayer_PreviewMouseLeftButtonUp(sender, e);
		}

		// Runs after every branch, including the Alt branch, so a line still being dragged does
		// not outlive the release.
		if (Model.IsDraggingNewLine)
		{
			Model.CancelNewLine();
		}

		HideAvatar();
		UpdateCursor();
	}

	public override void ControlLayer_PreviewKeyUp(object sender, KeyEventArgs e)
	{
		base.ControlLayer_PreviewKeyUp(sender, e);

		// Modifiers are read at key-up time, so the keys act only when nothing else is held.
		if (Keyboard.Modifiers != ModifierKeys.None)
		{
			return;
		}

		// Typed an "l" to start or finish a line
		if (e.Key == Key.L)
		{
			// L needs a GPS fix. Without one, the handler returns before UpdateCursor runs.
			if (Model.Gps.LastValidPosition == null)
			{
				return;
			}

			// L toggles between the two actions: it finishes the open line at the GPS point, or it
			// starts a new line there.
			if (Model.IsCreatingNewLine)
			{
				Model.FinishNewLine(Model.Projection.ToPoint(Model.Gps.LastValidPosition));
			}
			else
			{
				Model.StartNewLine(Model.Projection.ToPoint(Model.Gps.LastValidPosition));
			}
		}

		// Space adds a marker at the end of the survey timeline
		if (e.Key == Key.Space)
		{
			Model.InstantAddMarkerAtTime(Model.ViewSelectionModel.SurveyTimeline.End);
		}

		// Pressed ESC to cancel creating a line.
		if (e.Key == Key.Escape && Model.IsCreatingNewLine)
		{
			Model.CancelNewLine();
		}

		UpdateCursor();
	}

	

	public override void ControlLayer_PreviewMouseMove(object sender, MouseEventArgs e)
	{
		base.ControlLayer_PreviewMouseMove(sender, e);

		// Only a left-button drag with the other buttons released shows the avatar. Any other
		// button state hides it.
		if (e is {MiddleButton: MouseButtonState.Released, RightButton: MouseButtonState.Released, LeftButton: MouseButtonState.Pressed})
		{
			ShowAvatar();

			if (Keyboard.Modifiers == ModifierKeys.Alt)
			{
				// Line state is read from Model (IsCreatingNewLine, IsDraggingNewLine), which lets
				// a new SurveyLineTool on each move continue the same line.
				new SurveyLineTool(View, Model).ControlLayer_PreviewMouseMove(sender, e);
			}
			else if (Keyboard.Modifiers == ModifierKeys.None)
			{
				// Panning is skipped in now mode. In that case, or when the drag did not start far
				// from the path, the view follows the cursor only if auto-sync is on and no pan is
				// already running.
				if (View.StartedDragFarFromMagPath && !Model.IsNowMode)
				{
					View.IsDraggingPlot = true;
					View.ShiftPlot(View.CurrentPoint);
				}
				else if (!View.IsDraggingPlot && View.AutoSyncToCursor)
				{
					Model.Goto(View.CurrentPoint);
				}
			}
		}
		else
		{
			HideAvatar();
		}

		UpdateCursor();
	}

	public override void ControlLayer_MouseLeave(object sender, MouseEventArgs e)
	{
		base.ControlLayer_MouseLeave(sender, e);

		// Reset so the next entry does not keep the pan cursor or pan behaviour from an earlier
		// drag.
		View.StartedDragFarFromMagPath = false;

		if (Model.IsDraggingNewLine)
		{
			Model.CancelNewLine();
		}
		HideAvatar();

		UpdateCursor();
	}

	public override void ControlLayer_MouseDown(object sender, MouseButtonEventArgs e)
	{
		// The left button's state is not checked here. Any double-click with the right and middle
		// buttons released, and no modifier, adds a geo marker.
		if (e is { ClickCount: 2, RightButton:  MouseButtonState.Released, MiddleButton: MouseButtonState.Released })
		{
			if (Keyboard.Modifiers == ModifierKeys.None)
			{
				Model.AddGeoMarkerNearPoint(View.CurrentPoint, false);
			}
		}

		UpdateCursor();
	}

	/// <summary>
	/// Removes any drag outline, because this tool never draws a selection rectangle.
	/// </summary>
	protected override void UpdateOutline(Point startPoint, Point pos)
	{
		if (Outline != null)
		{
			// This is the multitool, disable dragging, just move the plot
			DestroyOutline();
		}
	}

	public override void UpdateCursor()
	{
		base.UpdateCursor();

		// Any other modifier, such as Ctrl or Shift, keeps the cursor that base.UpdateCursor set.
		switch (Keyboard.Modifiers)
		{
			case ModifierKeys.None:
				if (View.StartedDragFarFromMagPath)
				{
					// In now mode the arrow cursor matches the panning rule in PreviewMouseMove,
					// which does not pan in that mode.
					View.SetCursor(Model.IsNowMode ? Cursors.Arrow : Cursors.ScrollAll);
				}
				else
				{
					View.SetCursor(Cursors.Hand);
				}
				break;
			case ModifierKeys.Alt:
				// A new cursor object is built on every update while Alt is held.
				var cursor = CursorUtilities.CreateCursor("/Views;component/Shared/Cursors/SurveyLine.cur");
				View.SetCursor(cursor);
				break;
		}
	}
}
