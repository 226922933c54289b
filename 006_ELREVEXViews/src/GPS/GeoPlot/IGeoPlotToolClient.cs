/*
 * Surface that a geo plot tool works on: current and drag positions, a dragging flag, cursor
 * setting, a Canvas tool layer and a read-only model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ELREVEX.Views.GPS.GeoPlot;

public interface IGeoPlotToolClient
{
	Point CurrentPoint { get; set; }
	Point StartDragPosition { get; set; }
	Point CurrentDragPosition { get; set; }
	bool IsDraggingPlot { get; set; }
	void SetCursor (Cursor cur);
	Canvas ToolLayer { get; }
	IGeoPlotPresentationModel Model { get; }
}
