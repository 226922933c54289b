using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Views.Utilities;
using Point = System.Windows.Point;

namespace ELREVEX.Views.GPS.GeoPlot;

/// <summary>
/// A tool for drawing survey lines by clicking or dragging on the plot.
/// </summary>
public class SurveyLineTool : GeoPlotTool
{
	/// <summary>
	/// Sets the survey-line cursor as the default; all line state lives on the model, so this tool
	/// keeps no fields of its own.
	/// </summary>
	public SurveyLineTool(IGeoPlotMultiToolClient view, IGeoPlotPresentationModel model) : base(view, model)
	{
		DefaultCursor = CursorUtilities.CreateCursor("/Views;component/Shared/Cursors/SurveyLine.cur");
	}

	public override void ControlLayer_PreviewMouseDown(object sender, MouseButtonEventArgs e)
	{
		base.ControlLayer_PreviewMouseDown(sender, e);
		UpdateCursor();
	}

	public override void ControlLayer_PreviewMouseMove(object sender, MouseEventArgs e)
	{
		base.ControlLayer_PreviewMouseMove(sender, e);
        
		// Only a pure left-button drag draws; any other button held leaves the line untouched.
		if (e is { LeftButton: MouseButtonState.Pressed, RightButton: MouseButtonState.Released, MiddleButton: MouseButtonState.Released })
		{
			// Alt is allowed so the multitool can forward Alt-drags here and still draw a line.
			if (Keyboard.Modifiers is ModifierKeys.None or ModifierKeys.Alt)
			{
				Model.IsDraggingNewLine = true;

				// The first move of a drag starts the line, and later moves only stretch its
				// highlight to the pointer.
				if (Model.IsCreatingNewLine)
				{
					Model.LineHighlightToPoint(View.CurrentPoint);
				}
				else
				{
					Model.StartNewLine(View.CurrentPoint);
				}
			}
		}
		UpdateCursor();
	}


	public override void ControlLayer_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
	{
		// Only with no modifier or Alt does the release finish or start a line; with any other
		// modifier no line action is taken.
		if (Keyboard.Modifiers is ModifierKeys.Alt or ModifierKeys.None)
		{
			// They released the button where an active line drawing has been occurring.
			if (Model.IsDraggingNewLine || Model.IsCreatingNewLine)
			{
				Model.FinishNewLine(View.CurrentPoint);
			}
			else
			{
				// They released the button and we don't appear to be draggin. Start a new line.
				Model.StartNewLine(View.CurrentPoint);
			}

		}

		// A line still marked as being dragged after the release is cancelled rather than kept
		// half-finished.
		if (Model.IsDraggingNewLine)
		{
			Model.CancelNewLine();
		}

		View.IsDraggingPlot = false;
		UpdateCursor();
	}


	public override void ControlLayer_KeyUp(object sender, KeyEventArgs e)
	{
		base.ControlLayer_PreviewKeyUp(sender, e);

		// Keyboard shortcuts apply only with no modifier held, so Ctrl+S or Alt+L never start
		// lines.
		if (Keyboard.Modifiers != ModifierKeys.None)
		{
			return;
		}

		// Space adds a marker at the end of the survey timeline
		if (e.Key == Key.Space)
		{
			Model.InstantAddMarkerAtTime(Model.ViewSelectionModel.SurveyTimeline.End);
		}

		// Escape cancels the line being created
		if (e.Key == Key.Escape && Model.IsCreatingNewLine)
		{
			Model.CancelNewLine();
		}

		// This guard stops a missing position as well as one that reports itself invalid.
		if (Model.Gps.LastValidPosition?.IsValid() != true)
		{
			return;
		}

		// Typed an "e" for end a line
		if (e.Key == Key.E && Model.IsCreatingNewLine)
		{
			Model.FinishNewLine(Model.Projection.ToPoint(Model.Gps.LastValidPosition));
		}

		// S always starts a fresh line at the GPS position, finishing any open line first so the
		// two lines join at that point.
		if (e.Key == Key.S)
		{
			if (Model.IsCreatingNewLine)
			{
				Model.FinishNewLine(Model.Projection.ToPoint(Model.Gps.LastValidPosition));
			}
			Model.StartNewLine(Model.Projection.ToPoint(Model.Gps.LastValidPosition));
		}

		// L toggles: it finishes an open line or else starts one, never both at once.
		if (e.Key == Key.L)
		{
			if (Model.IsCreatingNewLine)
			{
				Model.FinishNewLine(Model.Projection.ToPoint(Model.Gps.LastValidPosition));
			}
			else
			{
				Model.StartNewLine(Model.Projection.ToPoint(Model.Gps.LastValidPosition));
			}
		}

		UpdateCursor();
	}

	public override void ControlLayer_MouseLeave(object sender, MouseEventArgs e)
	{
		base.ControlLayer_MouseLeave(sender, e);

		// A drag that leaves the plot cannot finish properly, so the drag-origin flag and any
		// dragged line are reset.
		View.StartedDragFarFromMagPath = false;
		if (Model.IsDraggingNewLine)
		{
			Model.CancelNewLine();
		}

		UpdateCursor();
	}

	/// <summary>
	/// The dragged rectangle outline is never drawn for this tool; lines are shown by the model
	/// instead.
	/// </summary>
	protected override void UpdateOutline(Point startPoint, Point pos)
	{
		if (Outline != null)
		{
			DestroyOutline();
		}
	}
}
