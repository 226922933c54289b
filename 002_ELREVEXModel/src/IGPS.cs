/*
 * Declares the GPS contract, which adds to the base GPS members the layback position, altitude,
 * dilution, geoid height and differential-correction fields, with property-change notification.
 */
using ELREVEX.Infrastructure.VO;
using System.ComponentModel;

namespace ELREVEX.Model;

public interface IGPS : IGPSBase, INotifyPropertyChanged
{
    double LaybackLatitude { get; set; }
    double LaybackLongitude { get; set; }
    double Altitude { get; set; }
    string AltitudeUnit { get; set; }
    double HorizontalDilution { get; set; }
    double GeoidHeight { get; set; }
    string GeoidHeightUnit { get; set; }
    double LastDGPSUpdate { get; set; }
    string DGPSStationID { get; set; }

    void AddReading(GPSReadingVO gpsReading);

    double GetInitBearing(List<GPSReadingVO> firstReadings);

}
