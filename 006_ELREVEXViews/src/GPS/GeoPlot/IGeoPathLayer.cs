/*
 * Path layer contract: DrawOverFishPath returns a WPF Path for a range given by two point indices,
 * and Clear empties the layer.
 */
using System.Windows;
using System.Windows.Shapes;
using ELREVEX.Infrastructure;
using ELREVEX.Model;
using ELREVEX.Views.GPS.GeoPlot.Tools;
using Path = System.Windows.Shapes.Path;

namespace ELREVEX.Views.GPS.GeoPlot;

public interface IGeoPathLayer
{
	Path DrawOverFishPath (int SelectionStartGeoPointIndex, int SelectionEndGeoPointIndex);
	void Clear ();
}
