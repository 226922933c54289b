/*
 * Renderer contract with a line brush, a projection and an angle, plus Draw, Clear and a style
 * chosen by name.
 */
using System.Windows.Media;
using ELREVEX.Infrastructure;
using ELREVEX.Model;

namespace ELREVEX.Views.GPS.GeoPlot;

public interface IGeoPlotRenderer
{
	Brush LineBrush { get; set; }
	IProjection Projection { get; set; }
	double Angle { get; set; }
	void Draw ();
	void Clear ();
	void SetStyle (string styleName);
}
