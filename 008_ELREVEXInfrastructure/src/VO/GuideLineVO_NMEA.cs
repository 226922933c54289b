/*
 * Guide line that adds integer hemisphere indicators for the latitude and longitude of both
 * endpoints.
 */
namespace ELREVEX.Infrastructure.VO;

public class GuideLineVO_NMEA : GuideLineVO
{
    public int StartLatHemisphere { get; set; }
    public int StartLonHemisphere { get; set; }
    public int EndLatHemisphere { get; set; }
    public int EndLonHemisphere { get; set; }

}
