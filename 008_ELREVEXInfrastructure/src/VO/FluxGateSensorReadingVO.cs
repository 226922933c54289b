/*
 * Magnetometer sensor reading whose four values store NaN as null and return NaN for null. An
 * unset value and an assigned NaN therefore read the same way.
 */
namespace ELREVEX.Infrastructure.VO;

public class FluxGateSensorReadingVO : SensorReadingVO
{
    private double? _magX;
    private double? _magY;
    private double? _magZ;
    private double? _magnitude;
    public double MagX { get => _magX ?? double.NaN; set => _magX = (double.IsNaN(value) ? null : value); }
    public double MagY { get => _magY ?? double.NaN; set => _magY = (double.IsNaN(value) ? null : value); }
    public double MagZ { get => _magZ ?? double.NaN; set => _magZ = (double.IsNaN(value) ? null : value); }
    public double Magnitude { get => _magnitude ?? double.NaN; set => _magnitude = (double.IsNaN(value) ? null : value); }
}
