/*
 * GPS contract for fish position that adds GGA readings to the base GPS behaviour and gives the
 * distance between fixes at two times.
 */
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Infrastructure.VO;
using System;

namespace ELREVEX.Model
{
    // GPS showing fish position
    public interface IFishGPS : IGPSBase
    {
        void AddReading(GPSGGAReadingVO ggaReading);
        double GetDistanceBetweenRecentFixes(DateTime prevReadingTime, DateTime currReadingTime);
    }
}
