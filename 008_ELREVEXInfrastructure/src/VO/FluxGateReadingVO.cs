/*
 * Plain three-axis magnetometer reading with a slot id. Magnitude is stored, not computed from the
 * axes.
 */
namespace ELREVEX.Infrastructure.VO;

public class FluxGateReadingVO : ReadingVO
{
    public int SlotId { get; set; }
    public double MagX { get; set; }
    public double MagY { get; set; }
    public double MagZ { get; set; }
    public double Magnitude { get; set; }
}
