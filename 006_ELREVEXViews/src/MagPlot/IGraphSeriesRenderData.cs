/*
 * Per-series render contract: Draw takes an x1 to x2 span with average, high and low Y values and
 * a portion to draw, and Initialize takes X and Y extents and a full-scale height.
 */
using System.Windows;
using ELREVEX.Infrastructure;
using ELREVEX.Model.Analysis;

namespace ELREVEX.Views.MagPlot;

public interface IGraphSeriesRenderData
{
	bool ShowTicks { get; set; }
	int SeriesIndex { get; set; }
	void ZeroYOffsets ();
	void Clear ();
	void Draw (double x1, double x2, double avgY, double highY, double lowY, double portionToDraw);
	void CloseFilledSeries ();
	void Initialize (double maxX, double maxY, double minY, double fullScaleHeight);
}
