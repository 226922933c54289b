using System.Windows.Data;

namespace ELREVEX.Views.GPS.GeoPlot;

/// <summary>
/// Draws the survey's markers on the map.
/// </summary>
public interface IGeoMarkerCanvas
{
	/// <summary>
	/// The label transform binding keeps labels readable while the plot rotates.
	/// </summary>
	Binding LabelTransformBinding { get; set; }
	void Clear ();
	void DrawAll ();
}
