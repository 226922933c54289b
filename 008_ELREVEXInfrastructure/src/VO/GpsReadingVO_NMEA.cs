/*
 * GPS reading that adds integer hemisphere indicators for latitude and longitude.
 */
namespace ELREVEX.Infrastructure.VO;

public class GPSReadingVO_NMEA : GPSReadingVO
{
    public int LatHemisphere { get; set; }
    public int LonHemisphere { get; set; }
}
