/*
 * Graph model contract that links a mag plot model, a graph view and a view selection model, with
 * drawing enable and disable, resize notifications and a scaling-offset flag.
 */
using System.Windows;
using ELREVEX.Infrastructure;
using ELREVEX.Model.Analysis;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;

namespace ELREVEX.Views.MagPlot;

public interface IMagGraphPresentationModel
{
	IMagPlotPresentationModelBase Model { get; set; }
	IMagGraphView View { get; set; }
	IViewSelectionModel ViewSelectionModel { get; set; }
	ITimeline Timeline { get; }
	bool IsOffsetAdjustedWhenScaling { get; set; }
	bool IsBusy { get; }
	void Clear ();
	/// <summary>
	/// Draw returns a bool, unlike the void Draw on IMagPlotPresentationModelBase.
	/// </summary>
	bool Draw ();
	void DisableDrawing ();
	void EnableDrawing ();
	void GraphWidthChanged (double previousHeight, double newHeight);
	void GraphHeightChanged (double previousHeight, double newHeight);
	void ZeroSelectedYOffsets ();
}
