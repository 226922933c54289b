/*
 * Graph view holding its model and a PlotCanvas graph layer.
 */
using System.Windows;

namespace ELREVEX.Views.MagPlot;

public interface IMagGraphView
{
	IMagGraphPresentationModel Model { get; set; }
	PlotCanvas GraphLayer { get; }
}
