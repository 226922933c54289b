/*
 * Adds a satellite count to the inherited GPSRMCReadingVO reading.
 */
namespace ELREVEX.Infrastructure.VO;

public class Sq2PositionReadingVO : GPSRMCReadingVO
{
    public int SatelliteCount { get; set; }
} 
