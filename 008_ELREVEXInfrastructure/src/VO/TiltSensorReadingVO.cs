/*
 * Tilt sensor reading whose pitch, roll and heading read as NaN until they are assigned.
 */
namespace ELREVEX.Infrastructure.VO;

public class TiltSensorReadingVO : SensorReadingVO
{
    /// <summary>
    /// A nullable backing field lets an unset angle read out as NaN.
    /// </summary>
    private double? _pitch;

    private double? _roll;

    private double? _heading;

    public double Pitch { get => _pitch ?? double.NaN; set => _pitch = value; }
    public double Roll { get => _roll ?? double.NaN; set => _roll = value; }

    /// <summary>
    /// Radians in NED from north
    /// </summary>
    public double Heading { get => _heading ?? double.NaN; set => _heading = value; }
} 
