/*
 * Contract for line parsers: CanParse tests a line, and Parse fills MagReading and GpsReading and
 * returns an int.
 */
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Parsing
{
    public interface IMagReadingParserBase
    {
        MagReadingVO MagReading { get; set; }
        GPSGGAReadingVO GpsReading { get; set; }
        bool? IsLocked { get; set; }
        string Name { get; set; }

        bool CanParse(string line);
        int Parse(string line);
    }
}
