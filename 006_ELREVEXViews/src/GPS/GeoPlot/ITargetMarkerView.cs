/*
 * Target marker view contract with a label transform binding, Clear, DrawAll and ClearSelection.
 */
using System.Windows.Data;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;

namespace ELREVEX.Views.GPS.GeoPlot;

public interface ITargetMarkerView
{
	Binding LabelTransformBinding { get; set; }
	void Clear ();
	void DrawAll ();
	void ClearSelection ();
}
