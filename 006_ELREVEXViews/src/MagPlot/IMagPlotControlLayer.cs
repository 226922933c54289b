/*
 * Control layer contract: a model, an active tool, a HairlineCursor with show, hide, move and
 * label update, hiding of the selection highlight, and a licensed-UI refresh.
 */
using System.Windows;
using System.Windows.Controls;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Views.MagPlot.Tools;

namespace ELREVEX.Views.MagPlot;

public interface IMagPlotControlLayer
{
	IMagPlotPresentationModelBase Model { get; set; }
	IMagPlotTool Tool { get; set; }
	HairlineCursor HairlineCursor { get; set; }
	void UpdateHairlineCursorLabel ();
	void HideHairlineCursor ();
	void ShowHairlineCursor ();
	void MoveHairlineCursorTo (double xPosition);
	void HideSelectionHighlight ();
	void UpdateLicensedUi ();
}
