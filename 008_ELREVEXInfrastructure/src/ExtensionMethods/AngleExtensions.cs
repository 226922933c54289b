/*
 * Parses and formats geographic angles in degrees, minutes and seconds, and does angle arithmetic:
 * wrapping, quadrants, sector tests, bearing and longitude differences, and a flat
 * meters-per-degree conversion. ParseAngle runs text through DmsRegex and returns a signed decimal
 * value. DegreesToDms, ToDecimalMinutes and DegreesToDMSString split a decimal value back into
 * parts, and use VirtuallyEquals from DoubleExtensions to carry a rounded-up 60 into the next
 * unit. AngleIsBetween wraps with WrapAngle and tests with IsBetween.
 */
using System;
using System.Text.RegularExpressions;

namespace ELREVEX.Infrastructure.ExtensionMethods;

public static class AngleExtensions
{
    /// <summary>
    /// Every group and unit mark is optional, so Match succeeds on any string, the empty one
    /// included, and missing parts come back as empty groups. The doubled quote is a literal "
    /// inside the verbatim string.
    /// </summary>
    public static Regex DmsRegex = new Regex(
        @"
                                  \s*(?<degrees>[+-]?\d*(?:\.\d+)?)?(?:°)?\s*
                                  (?<minutes>\d{0,2}(?:\.\d+)?)?(?:')?\s*
                                  (?<seconds>\d{0,2}(?:\.\d+)?)?(?:\"")?\s*
                                  (?<direction>[NnSsEeWw])?",
        RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);

    /// <summary>
    /// MetersToDegrees and DegreesToMeters both use this one flat factor, and as a writable static
    /// a change affects both everywhere. Example: 550 m gives 0.005°.
    /// </summary>
    public static double MetersPerDegree = 110000d;

    /// <summary>
    /// Example: "45° 30' 36" S" gives 45, 30, 36 and S, so the result is -(45 + 0.5 + 0.01) =
    /// -45.51. Empty groups fail TryParse and leave 0, and a missing direction becomes an empty
    /// string rather than N.
    /// </summary>
    public static double ParseAngle(this string sAngle)
    {
        var degrees = 0.0;
        var minutes = 0.0;
        var seconds = 0.0;
        var direction = "N";
        try
        {
            var parseResult = DmsRegex.Match(sAngle);
            if (parseResult.Success)
            {
                Double.TryParse(parseResult.Groups["degrees"].Value, out degrees);
                Double.TryParse(parseResult.Groups["minutes"].Value, out minutes);
                Double.TryParse(parseResult.Groups["seconds"].Value, out seconds);
                direction = parseResult.Groups["direction"].Value.ToUpper().Trim();
            }

            // IsNegative, unlike < 0, also catches -0, so text such as -0° 30' still comes out
            // negative; an S or W letter forces a negative sign whatever the degrees carried.
            var sign = double.IsNegative(degrees) ? -1 : 1;
            degrees = double.Abs(degrees);
            sign = direction == "S" || direction == "W" ? -1 : sign;
            return sign * (degrees + minutes / 60.0 + seconds / 3600.0);
        }
        catch (Exception)
        {
            // A null string makes Match throw and ends up here; after the message the method
            // returns NaN.
            System.Windows.MessageBox.Show($"Can't parse angle from text: {sAngle}", "Paste Error");
        }
        return double.NaN;
    }


    /// <summary>
    /// Writes the result into the caller's variable through ref as well as returning it; only
    /// degrees sets the sign, so (-12, 30, 0) gives -12.5.
    /// </summary>
    public static double DegreesFromDms(this ref double decimalDegrees, double degrees, double minutes, double seconds)
    {
        decimalDegrees = (double.IsNegative(degrees) ? -1 : 1) * (Math.Abs(degrees) + minutes / 60.0 + seconds / 3600.0);
        return decimalDegrees;
    }

    /// <summary>
    /// Example: 10.9999999 gives 10° 59' and seconds 59.99964, rounded to 60.00, and the two
    /// carries turn that into 11° 0' 0". Only degrees gets the sign back, so minutes and seconds
    /// stay non-negative.
    /// </summary>
    public static void DegreesToDms(this double decimalDegrees, out double degrees, out double minutes, out double seconds)
    {
        var sign = MathEx.SafeSign(decimalDegrees);
        decimalDegrees = Math.Abs(decimalDegrees);
        degrees = Math.Floor(decimalDegrees);
        minutes = Math.Floor((decimalDegrees - degrees) * 60);
        seconds = Math.Round((decimalDegrees - (degrees + minutes / 60)) * 3600, 2);

        if (seconds.VirtuallyEquals(60))
        {
            seconds = 0;
            minutes++;
        }

        if (minutes.VirtuallyEquals(60))
        {
            minutes = 0;
            degrees++;
        }
        degrees = degrees * sign;
    }

    public static string ToDdmString(this double decimalDegrees)
    {
        double d, dm;
        decimalDegrees.ToDecimalMinutes(out d, out dm);
        return $"{d:##0}° {dm:#0.######}'";
    }

    public static string ToDmsString(this double decimalDegrees)
    {
        double d, m, s;
        decimalDegrees.DegreesToDms(out d, out m, out s);
        return $"{d:##0}° {m:#0}' {s:#0.##}\"";
    }

    /// <summary>
    /// Minutes are not rounded, so the carry fires only when the arithmetic itself lands within one
    /// unit of 60; 12.5 gives 12 and 30.
    /// </summary>
    public static void ToDecimalMinutes(this double decimalDegrees, out double degrees, out double minutes)
    {
        var sign = MathEx.SafeSign(decimalDegrees);
        decimalDegrees = Math.Abs(decimalDegrees);
        degrees = Math.Truncate(decimalDegrees);
        var decimals = decimalDegrees - degrees;
        minutes = decimals * 60;
        if (minutes.VirtuallyEquals(60))
        {
            minutes = 0;
            degrees++;
        }
        degrees = degrees * sign;
    }

    /// <summary>
    /// Shifts θ by at most one turn and then picks a quadrant in radians; 0 and -π/2 exactly fall
    /// through to 4, while π/2 and π count as 2.
    /// </summary>
    public static int Quadrant(this double θ)
    {
        if (θ > Math.PI)
            θ -= 2.0 * Math.PI;

        if (θ < -Math.PI)
            θ += 2.0 * Math.PI;

        if (0 < θ && θ < Math.PI / 2.0)
            return 1;

        if (Math.PI / 2.0 <= θ && θ <= Math.PI)
            return 2;

        if (-Math.PI < θ && θ < -Math.PI / 2.0)
            return 3;

        return 4;
    }

    /// <summary>
    /// Approximates arctan(y/x) in radians with π/4·z + 0.273·z·(1 - |z|), the form fitted to
    /// ratios within [-1, 1]; x and y enter only through their ratio, and a zero in either returns
    /// 0.
    /// </summary>
    public static double FastArcTan2(double y, double x)
    {
        if (x == 0 || y == 0) return 0;
        var abs_y = y / x;
        return Math.PI / 4.0 * abs_y + 0.273 * abs_y * (1 - Math.Abs(abs_y));
    }

    // Converts decimal degrees to radians optimized for speed.
    public static double DegToRad(this double deg) => deg * Math.PI / 180.0;

    // Converts radians to decimal degrees optimized for speed.
    public static double RadToDeg(this double rad) => rad * 180.0 / Math.PI;

    // Converts meters to degrees optimized for speed.
    public static double MetersToDegrees(this double meters) => meters / MetersPerDegree;

    // Converts degrees to meters optimized for speed.
    public static double DegreesToMeters(this double degrees) => degrees * MetersPerDegree;

    public static bool AngleIsBetween(this double x, double x1, double x2, bool isInRadians = false)
    {
        // After wrapping, the bounds may come in either order and the shorter arc between them
        // is tested, so a range crossing 0/360 (e.g. 350 to 10) is the arc through north.
        x = WrapAngle(x, isInRadians);
        x1 = WrapAngle(x1, isInRadians);
        x2 = WrapAngle(x2, isInRadians);

        // With bounds 10 and 200 the gap is 190, so the complementary test runs: 300 passes and
        // 100 fails.
        return Math.Abs(x1 - x2) <= (isInRadians ? Math.PI : 180)
            ? x.IsBetween(x1, x2)
            : x >= Math.Max(x1, x2) || x <= Math.Min(x1, x2);
    }

    public static double WrapAngle(this double x, bool isInRadians = false)
    {
        var full = isInRadians ? 2 * Math.PI : 360;

        // C# % keeps the sign of the dividend, so -30 % 360 is -30 and the next step turns it into
        // 330; 720 becomes 0.
        x = x % full;

        if (x < 0)
            x += full;

        return x;
    }

    /// <summary>
    /// Same split and carries as DegreesToDms, but the sign is written in front as text and seconds
    /// always show two decimals.
    /// </summary>
    public static string DegreesToDMSString(this double decimalDegrees)
    {
        var sign = MathEx.SafeSign(decimalDegrees);
        decimalDegrees = Math.Abs(decimalDegrees);
        var deg = Math.Floor(decimalDegrees);
        var min = Math.Floor((decimalDegrees - deg) * 60);
        var sec = Math.Round((decimalDegrees - (deg + min / 60)) * 3600, 2);

        if (sec.VirtuallyEquals(60))
        {
            sec = 0;
            min++;
        }

        if (min.VirtuallyEquals(60))
        {
            min = 0;
            deg++;
        }

        var signString = sign < 0 ? "-" : "";

        return $"{signString}{deg:##0}° {min:#0}' {sec:#0.00}\"";
    }

    /// <summary>
    /// Packs degrees and minutes into one DD.MM number: 12.5 gives 12 + 30/100 = 12.30, and -12.5
    /// gives -12.30 because truncation keeps the sign.
    /// </summary>
    public static double ToDecimalMinutes(this double decimalDegrees)
    {
        var deg = Math.Truncate(decimalDegrees);
        var decimals = (decimalDegrees - deg) * 60;
        return deg + decimals / 100;
    }

    /// <summary>
    /// Returns b - a, wrapped once into [-180, 180]: a = 170 and b = -170 give -340, which becomes
    /// 20.
    /// </summary>
    public static double LongitudeDiff(this double a, double b)
    {
        var val = -(a - b);
        if (val > 180) val -= 360;
        else if (val < -180) val += 360;
        return val;
    }

    /// <summary>
    /// The loops bring negative inputs into [0, 360), and the difference is then folded to the
    /// short way round, so 350 and 10 give 20.
    /// </summary>
    public static double BearingDiff(this double a, double b)
    {
        for (; a < 0; a = (a + 360) % 360) { }
        for (; b < 0; b = (b + 360) % 360) { }

        var val = (Math.Abs(a - b) + 360) % 360;
        if (val > 180) val = 360 - val;
        return val;
    }

    /// <summary>
    /// Wraps the given longitude into the range [-180, 180]
    /// </summary>
    public static double WrapLongitude(this double longitude)
    {
        // Infinity and NaN come back unchanged. Otherwise IEEERemainder rounds the quotient to the
        // nearest integer, so 190 becomes -170.
        if (double.IsInfinity(longitude) || double.IsNaN(longitude))
            return longitude;
        else
            return Math.IEEERemainder(longitude, 360);
    }

    /// <summary>
    /// Wraps the given latitude into the range [-90, 90].
    /// </summary>
    public static double WrapLatitude(this double latitude)
    {
        if (double.IsInfinity(latitude) || double.IsNaN(latitude))
            return latitude;
        else
        {
            // Shifting by 90 and folding above 180 reflects across the poles: 100 goes 190, 170,
            // 80, and -100 goes 350, 10, -80. Adding 360 before the second % undoes a negative
            // remainder.
            var ret = latitude + 90;
            ret %= 360;
            ret += 360;
            ret %= 360;

            if (ret > 180) ret = 360 - ret;
            return ret - 90;
        }
    }
}
