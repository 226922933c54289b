/*
 * Panel model that adds its view, an IMag, boat and fish display flags and a layback to the base
 * GPS model.
 */
using ELREVEX.Model;

namespace ELREVEX.Views.GPS
{

    public interface IGPSPanelPresentationModel: IGPSPresentationModel
    {
        IGPSPanelView View { get; set; }
        IMag Mag { get; set; }

        bool ShowBoatGPS { get; set; }
        bool ShowFishGPS { get; set; }

        ILayback Layback { get; set; }
    }
}
