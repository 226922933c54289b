namespace ELREVEX.Infrastructure.VO;

/// <summary>
/// Orientation angles are in radians in the NED frame. The other fields hold the raw sensor
/// channels of one reading.
/// </summary>
public class VectorMagReadingVO : ReadingVO
{
    /// <summary>
    /// radian pitch in NED
    /// </summary>
    public double Pitch { get; set; }
    
    /// <summary>
    /// radian roll in NED
    /// </summary>
    public double Roll { get; set; }

    /// <summary>
    /// Radians relative to stack's Z axis, in NED
    /// </summary>
    public double Heading { get; set; }

    #region std decoder 2 params
    public double MagX { get; set; }

    public double MagY { get; set; }

    public double MagZ { get; set; }

    public double GyroX { get; set; }

    public double GyroY { get; set; }

    public double GyroZ { get; set; }

    public double AccX { get; set; }

    public double AccY { get; set; }

    public double AccZ { get; set; }

    public double ImuMagX { get; set; }

    public double ImuMagY { get; set; }

    public double ImuMagZ { get; set; }

    public int Flag { get; set; }

    public double TiltX { get; set; }

    public double TiltY { get; set; }

    public double StatusPitch { get; set; }

    public double StatusRoll { get; set; }

    public double SensorTemperature { get; set; }
    #endregion std decoder 2 params
}
