/*
 * Extends the basic tool client with auto-sync and drag-origin flags, a marker cursor, plot scale
 * and shift operations, and a rotation binding.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Model;

namespace ELREVEX.Views.GPS.GeoPlot;

public interface IGeoPlotMultiToolClient : IGeoPlotToolClient
{
	bool AutoSyncToCursor { get; set; }
	bool StartedDragFarFromMagPath { get; set; }
	Cursor MarkerCursor { get; }
	void ScaleDragPlot (Point newPosition);
	void ScalePlotToCenter (double ratio);
	void ShiftPlot (Point newPosition);
	Binding RotationTransformBinding { get; set; }
}
