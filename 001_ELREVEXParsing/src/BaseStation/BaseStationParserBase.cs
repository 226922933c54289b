/*
 * Gives a parser a new reading built without sensors, then fills its sensor lists from the base
 * station structure.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Parsing.Base;

namespace ELREVEX.Parsing.BaseStation
{
    public class BaseStationParserBase
    {
        public static void InitBaseStationReading(MagReadingParserBase parser)
        {
            parser.MagReading = new MagReadingVO(initSensors: false);
            parser.MagReading.InitSensorLists(MagStructure.GetBaseStation());
        }
    }
}
