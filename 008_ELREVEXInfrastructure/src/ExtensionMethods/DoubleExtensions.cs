/*
 * Numeric helpers for doubles: threshold zones, range tests and clamping, rounding to significant
 * digits or to 1-2-5 steps, bit-level near-equality, hypotenuses, and mapping a 0 to 1 value onto
 * color ramps. VirtuallyEquals is also what the angle code uses to spot a rounded-up 60. The three
 * ramps share one pattern: scale to a hue, pick a segment with Floor, blend by the fraction, then
 * turn each channel into a byte through the private Clamp.
 */
namespace ELREVEX.Infrastructure.ExtensionMethods;

using System;

public static class DoubleExtensions
{
    /// <summary>
    /// Bad is -1, Marginal 0 and Good 1.
    /// </summary>
    public enum VerticalZone
    {
        Bad = -1,
        Marginal,
        Good
    }

    /// <summary>
    /// The larger of the two thresholds sets the direction. With good 10 and bad 2, 12 is Good, 1
    /// is Bad and 5 is Marginal. A value equal to a threshold, equal thresholds and NaN all land on
    /// Marginal.
    /// </summary>
    public static VerticalZone GetVerticalZone(this double value, double goodThreshold, double badThreshold)
    {
        if (double.IsNaN(value))
            return VerticalZone.Marginal;
        if (value.IsBadVerticalZone( goodThreshold, badThreshold))
            return VerticalZone.Bad;
        if (value.IsGoodVerticalZone(goodThreshold, badThreshold))
            return VerticalZone.Good;

        return VerticalZone.Marginal;
    }

    private static bool IsGoodVerticalZone(this double value, double goodThreshold, double badThreshold)
    {
        var goodBelowBad = goodThreshold < badThreshold;

        return goodThreshold > badThreshold && value > goodThreshold ||
               goodBelowBad && value < goodThreshold;
    }

    private static bool IsBadVerticalZone(this double value, double goodThreshold, double badThreshold)
    {
        var goodAboveBad = goodThreshold > badThreshold;

        return badThreshold > goodThreshold && value > badThreshold ||
               goodAboveBad && value < badThreshold;
    }

    /// <summary>
    /// Reversed bounds also work: 3 between 10 and 0 gives (3 - 10) / (0 - 10) = 0.7. A range of
    /// zero width gives the midpoint 0.5.
    /// </summary>
    public static double FractionOfRange(this double x, double low, double high)
    {
        if (low == high)
            return 0.5;

        return ((x - low) / (high - low)).Clamp(0, 1);
    }

    /// <summary>
    /// Any zero divisor, -0 included, is replaced, so with the default x / 0 returns x itself.
    /// </summary>
    public static double SafeDiv(this double x, double y, double safeDivisor = 1)
    {
        if (y == 0)
            y = safeDivisor;

        return x / y;
    }

    public static bool IsNaN(this double x)
    {
        return double.IsNaN(x);
    }

    /// <summary>
    /// Inclusive, with bounds in either order. NaN in any argument makes it false, and
    /// IsOutsideRange then reports true.
    /// </summary>
    public static bool IsBetween(this double x, double x1, double x2)
    {
        return (x1 <= x && x <= x2) || (x2 <= x && x <= x1);
    }

    public static bool IsOutsideRange(this double x, double x1, double x2)
    {
        return !IsBetween(x, x1, x2);
    }

    /// <summary>
    /// Rounds a positive x up to 1, 2 or 5 times a power of ten, based on its mantissa r in [1,
    /// 10). Example: 37 gives p 1 and r 3.7, so 5 × 10 = 50; 0.15 gives 0.2.
    /// </summary>
    public static double RoundToHumanReadableIncrement(this double x)
    {
        var logx = Math.Log10(x);
        var p = Math.Floor(logx);
        var l = logx - p;
        var r = Math.Pow(10, l);
        double m;

        if (r > 5)
            m = 10;
        else if (r > 2)
            m = 5;
        else if (r > 1)
            m = 2;
        else
            m = 1;

        return m * Math.Pow(10, p);
    }

    public static double Clamp(this double x, double low, double high)
    {
        var lo = low <= high ? low : high;
        var hi = low >= high ? low : high;
        return Math.Min(Math.Max(lo, x), hi);
    }

    /// <summary>
    /// Reads both doubles as 64-bit integers, which for the same sign grow with magnitude, so their
    /// difference counts the representable doubles between the two values. Example: 0.1 + 0.2 and
    /// 0.3 lie one step apart, so they match with the default of 1 unit.
    /// </summary>
    public static bool VirtuallyEquals(this double value1, double value2, long units = 1)
    {
        var lValue = BitConverter.DoubleToInt64Bits(value1);
        var rValue = BitConverter.DoubleToInt64Bits(value2);

        // Values of opposite sign are compared exactly, which still lets +0 and -0 match.
        if ((lValue >> 63) != (rValue >> 63))
            return (value1 == value2);

        return Math.Abs(lValue - rValue) <= units;
    }

    public static string ToStringSigDigs(this double x)
    {
        string s;
        if (Math.Abs(x) >= 1.0 || x == 0)
            s = x.ToString("N0");
        else
        {
            // For |x| < 1, gives one significant decimal, e.g. 0.037 gives N2 = 0.04. Zero takes
            // the N0 branch above.
            var significantDigits = (int)Math.Truncate((Math.Log10(Math.Abs(x)) * (-1))) + 1;
            s = x.ToString("N" + significantDigits);

        }
        return s;
    }

    /// <summary>
    /// precision counts significant digits. Example: 12345 with 2 gives exponent floor(4.09 + 1 -
    /// 2) = 3 and Round(12.345) = 12, so 12000. Zero returns early because Log10(0) is -infinity.
    /// </summary>
    public static double RoundToPrecision(this double value, double precision)
    {
        if (double.IsNaN(value))
            return value;

        if (value.VirtuallyEquals(0))
            return 0;

        var exponent = Convert.ToInt32(Math.Floor(Math.Log10(Math.Abs(value)) + 1 - precision));

        return Math.Round(Math.Pow(10, (-exponent)) * value)*Math.Pow(10, exponent);
    }

    /// <summary>
    /// Doubling first lets the last kept digit land on halves: 1.26 with 2 digits goes to 2.52,
    /// then 2.5, then 1.25.
    /// </summary>
    public static double RoundToHalfPrecision(this double value, double precision)
    {
        return (value * 2).RoundToPrecision(precision) / 2;
    }

    public static double Hypotenuse(this double x, double y)
    {
        return Math.Sqrt(x * x + y * y);
    }
    /// <summary>
    /// Dividing the smaller value by the larger avoids squaring, so 1e200 and 1e200 give 1e200 × √2
    /// where Hypotenuse overflows to infinity. The zero test avoids 0 / 0.
    /// </summary>
    public static double NumericallyStableHypotenuse(this double x, double y)
    {
        var mn = Math.Min(x, y);
        var mx = Math.Max(x, y);

        if (mx == 0.0)
            return 0.0;
        else
        {
            var m = mn / mx;
            return mx * Math.Sqrt(1.0 + (m * m));
        }
    }
    public static double EuclideanDistance(this double x, double y)
    {
        return Hypotenuse(x,y);
    }

    /// <summary>
    /// h is expected from 0 to 1 and is scaled by 360 into a hue, using the same sextants as
    /// DoubleToColor. Example: 0.25 gives 90, so (127, 255, 0).
    /// </summary>
    public static void ToRgb(this double h, out byte r, out byte g, out byte b)
    {
        const int hueLimit = 0x168;

        double preR, preG, preB;
        
        var hueValue = h*
                       hueLimit;

        // A value below 0 jumps to -60, which lands in case -1 and gives black. A value above 1 is
        // held at 360, which lands in case 6 and gives magenta (255, 0, 255).
        if (hueValue < 0)
            hueValue = -60;

        if (hueValue > hueLimit)
            hueValue = hueLimit;

        var hf = hueValue / 60.0;

        var fliI = (int)Math.Floor(hf);

        var fraction = hf - fliI;
        var fraction1 = 1d - fraction;
        var fraction2 = fraction;

        switch (fliI)
        {
            case 0:
                preR = 1.0;
                preG = fraction2;
                preB = 0.0;
                break;

            case 1:
                preR = fraction1;
                preG = 1.0;
                preB = 0.0;
                break;

            case 2:
                preR = 0.0;
                preG = 1;
                preB = fraction2;
                break;

            case 3:
                preR = 0.0;
                preG = fraction1;
                preB = 1.0;
                break;

            case 4:
                preR = fraction2;
                preG = 0.0;
                preB = 1.0;
                break;

            case 5:
                preR = 1.0;
                preG = 0.0;
                preB = fraction1;
                break;

            case 6:
                preR = 1.0;
                preG = 0.0;
                preB = 1.0;
                break;

            case -1:
                preR = 0.0;
                preG = 0.0;
                preB = 0.0;
                break;

            default:
                preR = 1.0;
                preB = 1.0;
                preG = 1.0;
                break;
        }
        r = Clamp((int) (preR*255.0));
        g = Clamp((int) (preG*255.0));
        b = Clamp((int) (preB*255.0));
    }
      
    private static byte Clamp(int i)
    {
        if (i < 0)
            return 0;
        if (i > 0xff)
            return 0xff;
        return (byte)i;
    }

    /// <summary>
    /// All three channels get the same byte, e.g. 0.5 gives 127; values outside 0 to 1 clamp to
    /// black or white.
    /// </summary>
    public static void ToGrayscale(this double h, out byte r, out byte g, out byte b)
    {
        r = Clamp((int)(h * 255.0));
        g = Clamp((int)(h * 255.0));
        b = Clamp((int)(h * 255.0));
    }

    /// <summary>
    /// Splits 0 to 1 into 72-degree bands running blue, cyan, green, yellow, red, magenta. Example:
    /// 0.5 gives 180, band 2 at fraction 0.5, so (127, 255, 0).
    /// </summary>
    public static void ToRainbow(this double h, out byte r, out byte g, out byte b)
    {
        const int hueLimit = 360;

        double preR, preG, preB;

        var hueValue = h *
                       hueLimit;

        // A value below 0 becomes -72, which lands in band -1 and gives black. A value of 1 or
        // more is held at 360, which lands in band 5 and gives magenta (255, 0, 255).
        if (hueValue < 0)
            hueValue = -72;

        if (hueValue > hueLimit)
            hueValue = hueLimit;

        var hf = hueValue / 72.0;

        var fliI = (int)Math.Floor(hf);

        var fraction = hf - fliI;
        var fraction1 = 1d - fraction;
        var fraction2 = fraction;

        switch (fliI)
        {
            case 0:
                preR = 0.0;
                preG = fraction2;
                preB = 1.0;
                break;

            case 1:
                preR = 0.0;
                preG = 1.0;
                preB = fraction1;
                break;

            case 2:
                preR = fraction2;
                preG = 1.0;
                preB = 0.0;
                break;

            case 3:
                preR = 1.0;
                preG = fraction1;
                preB = 0.0;
                break;

            case 4:
                preR = 1.0;
                preG = 0.0;
                preB = fraction2;
                break;

            case 5:
                preR = 1.0;
                preG = 0.0;
                preB = 1.0;
                break;

            case 6:
                preR = 1.0;
                preG = 1.0;
                preB = 1.0;
                break;
            case -1:
                preR = 0;
                preG = 0;
                preB = 0;
                break;

            default:
                preR = 1.0;
                preB = 1.0;
                preG = 1.0;
                break;
        }
        r = Clamp((int)(preR * 255.0));
        g = Clamp((int)(preG * 255.0));
        b = Clamp((int)(preB * 255.0));
    }
}
