/*
 * Control panel contract with the plot presentation model, a settable integer tool index, and
 * UpdateStructure.
 */
using System.Windows.Controls;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure;

namespace ELREVEX.Views.GPS.GeoPlot;

public interface IGeoPlotControlPanelView
{
	IGeoPlotPresentationModel Model { get; set; }
	int ToolIndex { get; set; }
	void UpdateStructure ();
}
