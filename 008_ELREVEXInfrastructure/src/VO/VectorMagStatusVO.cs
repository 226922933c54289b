namespace ELREVEX.Infrastructure.VO;

/// <summary>
/// Status of the vector sensor stack. Unlike ReadingVO, its times are not forced to UTC.
/// </summary>
public class VectorMagStatusVO
{
    public DateTime ReadingTime { get; set; }

    public DateTime SystemTime { get; set; }

    public double SensorTemperature { get; set; }

    /// <summary>
    /// Radians the stack is pitched down in link's NED
    /// </summary>
    public double Pitch { get; set; }

    /// <summary>
    /// Radians the stack is rolled starboard down its link's NED
    /// </summary>
    public double Roll { get; set; }

    public int Flag { get; set; }

    public double TiltY { get; set; }

    public double TiltX { get; set; }
} 
