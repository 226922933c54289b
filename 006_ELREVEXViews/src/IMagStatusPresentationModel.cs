/*
 * Model for the mag status display, holding its view, the IMag and a simulated flag.
 */
using ELREVEX.Model;

namespace ELREVEX.Views
{
    public interface IMagStatusPresentationModel
    {
        IMagStatusView View { get; set; }
        IMag Mag { get; set; }
        bool IsSimulatedMag { get; set; }
    }
}
