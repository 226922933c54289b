/*
 * Depth sensor reading whose Depth reads as NaN until it is assigned. Zero holds one shared
 * instance with depth 0.
 */
namespace ELREVEX.Infrastructure.VO;

public class DepthSensorReadingVO : SensorReadingVO
{
    private double? _depth;
    private static DepthSensorReadingVO _zero;
    public double Depth { get => _depth ?? double.NaN; set => _depth = value; }

    public static DepthSensorReadingVO Zero = _zero ?? new DepthSensorReadingVO() {Depth=0.0};
}
