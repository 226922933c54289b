/*
 * Nav assist view contract: update guide lines, select one, and hold a settable model.
 */
using ELREVEX.Infrastructure.VO;
using ELREVEX.Views.GPS.GeoPlot;

namespace ELREVEX.Views.GPS.NavAssist;

public interface INavAssistView
{
	void UpdateGuideLines ();
	void SelectGuideLine (GuideLineVO guideLine);
	INavAssistPresentationModel Model { get; set; }
}
