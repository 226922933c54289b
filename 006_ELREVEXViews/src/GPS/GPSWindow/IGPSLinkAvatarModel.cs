/*
 * Exposes a settable fish GPS, a GPS and an internal-GPS flag.
 */
using ELREVEX.Model;

namespace ELREVEX.Views.GPS.GPSWindow;

public interface IGPSLinkAvatarModel
{
	IFishGPS FishGPS { get; set; }
	IGPS GPS { get; set; }
	bool HasInternalGps { get; set; }
}
