/*
 * Surface that a mag plot tool drives. As an IInputElement it carries WPF input events, focus and
 * mouse capture, and it adds cursor, model, mouse and drag positions, scale and shift calls,
 * hairline cursor control and selection highlight operations.
 */
using System.Windows;
using System.Windows.Input;
using ELREVEX.Infrastructure;
using ELREVEX.Views.GPS.GeoPlot;
using ELREVEX.Views.MagPlot.Tools;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;

namespace ELREVEX.Views.MagPlot;

public interface IMagPlotToolClient : IInputElement
{
	Cursor Cursor { get; set; }
	IMagPlotPresentationModelBase Model { get; set; }
	Point ContextMenuPosition { get; set; }
	Point LastMousePosition { get; set; }
	double DragStartPosition { get; set; }
	void StartDraggingSelectionHighlight ();
	void HideSelectionHighlight ();
	/// <summary>
	/// Each ApplyChange call takes a raw delta and a sensitivity as separate doubles.
	/// </summary>
	void ApplyChangeToScaleY (double delta, double sensitivity);
	void ApplyChangeToScaleX (double delta, double sensitivity);
	void ApplyChangeToShiftX (double delta, double sensitivity);
	void ApplyChangeToShiftY (double delta, double sensitivity);
	void ShowHairlineCursor ();
	void HideHairlineCursor ();
	void MoveHairlineCursor (MouseEventArgs e);
	void ExtendSelectionHighlightTo (double x);
	void DeleteHighlighted ();
	void UndeleteHighlighted ();
	bool IsSelectionHighlighted ();
	void SelectPoint (double xPosition);
}
