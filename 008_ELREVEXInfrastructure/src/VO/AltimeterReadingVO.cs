/*
 * Altimeter reading whose Altitude reads as NaN until it is assigned. Zero is a shared instance
 * with altitude and signal strength both 0.
 */
using System.Diagnostics;

namespace ELREVEX.Infrastructure.VO;

[DebuggerDisplay("{SlotId}: {Altitude}")]
public class AltimeterReadingVO : SensorReadingVO
{
    private double? _altitude;
    private static AltimeterReadingVO _zero;
    public double Altitude { get => _altitude ?? double.NaN; set => _altitude = value; }

    public int SignalStrength { get; set; }

    public static AltimeterReadingVO Zero
    {
        get
        {
            // ??= creates the instance on first access only, so every later caller gets that same
            // object.
            return _zero ??= new AltimeterReadingVO() { Altitude = 0.0, SignalStrength = 0 };
        }
    }
}
