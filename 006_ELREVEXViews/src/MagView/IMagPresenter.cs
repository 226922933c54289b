/*
 * Presenter contract that gathers mag, GPS, view, sync master, sensor selector model and view
 * selection, with a read-only error monitor and transceiver, plus Run and SelectTool, which takes
 * a mag plot tool.
 */
using System.Windows.Threading;
using ELREVEX.Infrastructure;
using ELREVEX.Model;
using ELREVEX.Views.Error;

namespace ELREVEX.Views.MagView;

public interface IMagPresenter
{
	IMag Mag { get; set; }
	IGPS GPS { get; set; }
	IMagView View { get; set; }
	ISyncMaster SyncMaster { get; set; }
	SensorSelector.ISensorSelectorPresentationModel StructureModel { get; set; }
	bool ShowTools { get; set; }
	void Run ();
	void SelectTool (MagPlot.Tools.IMagPlotTool selectedIndex);
	IErrorMonitorPresentationModel ErrorMonitorPresentationModel { get; }
	IViewSelectionModel ViewSelectionModel { get; set; }
	ITransceiver Transceiver { get; }
}
