/*
 * Model of the GPS window. It gathers the GPS device, the IMag, a list of GPS readings and three
 * child models: the GPS panel, the geo plot and a serial port terminal. It also exposes the view
 * selection model and an internal-GPS flag.
 */
using ELREVEX.DebugTools.SerialPortMonitor;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using System.Collections.Generic;

namespace ELREVEX.Views.GPS
{

    public interface IGPSWindowPresentationModel
    {
        IGPSWindowView View { get; set; }
        List<GPSReadingVO> GPSReadings { get; set; }
        IGPS GPS { get; set; }
        IMag Mag { get; set; }
        IGPSPanelPresentationModel GPSPanelModel { get; set; }
        IGeoPlotPresentationModel GeoPlotModel { get; set; }
        ISerialPortMonitorPresentationModel GPSTerminalModel { get; set; }
        bool HasInternalGps { get; set; }

        IViewSelectionModel ViewSelectionModel { get; }

        void Show();
    }
}
