/*
 * Guide line layer contract: draw all lines or one (isFastDraw defaults to false), clear, hit-test
 * a Point to a GuideLineVO, and a label transform binding.
 */
using System.Windows;
using System.Windows.Data;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Views.GPS.GeoPlot;

public interface IGuideLineLayer
{
	bool IsHitTestVisible { get; set; }
	void DrawAll (bool isFastDraw = false);
	void Draw (GuideLineVO guideLine, bool isFastDraw = false);
	void Clear ();
	GuideLineVO HitTestGuideLine (Point hitPoint);
	Binding LabelTransformBinding { get; set; }
}
