/*
 * Grid view with a model, vertical spacing, a grid brush and Draw.
 */
using System.Windows.Media;

namespace ELREVEX.Views.MagPlot;

public interface IMagPlotGridView
{
	IMagPlotPresentationModelBase Model { get; set; }
	double VerticalSpacing { get; set; }
	Brush GridBrush { get; set; }
	void Draw ();
}
