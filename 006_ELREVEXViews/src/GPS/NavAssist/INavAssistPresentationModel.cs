/*
 * Read-only mag, GPS, guide line and view selection sources, plus a settable view.
 */
using ELREVEX.Infrastructure.VO;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Model;

namespace ELREVEX.Views.GPS.NavAssist;


public interface INavAssistPresentationModel
{
    IMag Mag { get; }
    IGPS Gps { get; }
    IGuideLine GuideLine { get; }
    IViewSelectionModel ViewSelectionModel { get; }
    INavAssistView View { get; set; }
}
