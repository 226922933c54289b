/*
 * Converts WPF Color values between color models: it packs ARGB into integers, builds colors from
 * hue, saturation and value, and converts between RGB and hue, lightness and saturation.
 * RandomHue, both FromHsv overloads and HsvToColor all go through HsvToRgb, which wraps the hue
 * into [0, 360) and clamps each channel to a byte. DoubleToColor turns a hue alone into a
 * saturated color, and HlsToRgb and RgbToHls form a pair around the QqhToRgb ramp.
 */
using System;
using System.Windows.Media;

namespace ELREVEX.Infrastructure.ExtensionMethods;

public static class ColorExtensions
{
    /// <summary>
    /// Widens the packed 0xAARRGGBB value, so the result is never negative; opaque red gives
    /// 4294901760.
    /// </summary>
    public static Int64 ToInt64(this Color color)
    {
        return Convert.ToInt64(color.ToUInt());
    }

    public static Color RandomHue(
        this Color c,
        double s = 0.8,
        double v = 0.8)
    {
        // A new Random on every call; calls close together can repeat the same hue. h is in
        // [0,360), the degrees that HsvToRgb expects.
        var h = new Random().NextDouble() * 360;
        return c.FromHsv(h, s, v);
    }

    /// <summary>
    /// The receiver's channels are not read. c only selects this overload, and the method returns a
    /// new opaque color.
    /// </summary>
    public static Color FromHsv(this Color c, double h, double s, double v)
    {
        c = FromHsv(h, s, v);
        return c;
    }

    public static Color FromHsv(double h, double s, double v)
    {
        byte r, g, b;
        HsvToRgb(h, s, v, out r, out g, out b);
        return Color.FromArgb(255, r, g, b);
    }

    /// <summary>
    /// Saturation and value play no part: the hue alone picks a sextant, giving one channel 1, one
    /// 0 and one the blend. Example: 90 gives sextant 1 at fraction 0.5, so (127, 255, 0).
    /// </summary>
    public static void DoubleToColor(double h, out byte r, out byte g, out byte b)
    {
        // Stepping by whole turns brings any finite hue into [0, 360) before the sextant is
        // chosen, e.g. -30 becomes 330.
        while (h < 0)
            h += 360;
        while (h >= 360)
            h -= 360;
        var hf = h / 60.0;
        var fliI = (int)Math.Floor(hf);
        var fraction = hf - fliI;
        var fraction1 = 1d - fraction;
        var fraction2 = fraction;
        double red;
        double green;
        double blue;
        switch (fliI)
        {
            case 0:
                red = 1.0;
                green = fraction2;
                blue = 0.0;
                break;
            case 1:
                red = fraction1;
                green = 1.0;
                blue = 0.0;
                break;
            case 2:
                red = 0.0;
                green = 1.0;
                blue = fraction2;
                break;
            case 3:
                red = 0.0;
                green = fraction1;
                blue = 1.0;
                break;
            case 4:
                red = fraction2;
                green = 0.0;
                blue = 1.0;
                break;
            case 5:
                red = 1.0;
                green = 0.0;
                blue = fraction1;
                break;
            case 6:
                red = 1.0;
                green = fraction2;
                blue = 0.0;
                break;
            case -1:
                red = 1.0;
                green = 0.0;
                blue = fraction1;
                break;
            default:
                red = 1.0;
                blue = 1.0;
                green = 1.0;
                break;
        }
        r = Clamp((int)(red * 255.0));
        g = Clamp((int)(green * 255.0));
        b = Clamp((int)(blue * 255.0));
    }

    public static Color HsvToColor(double h, double s, double v)
    {
        byte r, g, b;
        HsvToRgb(h, s, v, out r, out g, out b);
        return Color.FromRgb(r, g, b);
    }

    /// <summary>
    /// S and V are fractions from 0 to 1. A zero value gives black, and a zero saturation gives a
    /// gray of level V, before any hue work.
    /// </summary>
    public static void HsvToRgb(double h, double S, double V, out byte r, out byte g, out byte b)
    {
        while (h < 0)
            h += 360;

        while (h >= 360)
            h -= 360;

        double R, G, B;
        if (V <= 0)
        {
            R = G = B = 0;
        }
        else if (S <= 0)
        {
            R = G = B = V;
        }
        else
        {
            // pv, qv and tv are the low, falling and rising channel levels inside the sextant.
            // Example: h 30, S 1, V 1 gives i 0, f 0.5, pv 0 and tv 0.5, so (255, 127, 0).
            var hf = h / 60.0;
            var i = (int)Math.Floor(hf);
            var f = hf - i;
            var pv = V * (1 - S);
            var qv = V * (1 - S * f);
            var tv = V * (1 - S * (1 - f));

            switch (i)
            {
                // Red is the dominant color

                case 0:
                    R = V;
                    G = tv;
                    B = pv;
                    break;

                // Green is the dominant color

                case 1:
                    R = qv;
                    G = V;
                    B = pv;
                    break;

                case 2:
                    R = pv;
                    G = V;
                    B = tv;
                    break;

                // Blue is the dominant color

                case 3:
                    R = pv;
                    G = qv;
                    B = V;
                    break;

                case 4:
                    R = tv;
                    G = pv;
                    B = V;
                    break;

                // Red is the dominant color

                case 5:
                    R = V;
                    G = pv;
                    B = qv;
                    break;

                case 6:
                    R = V;
                    G = tv;
                    B = pv;
                    break;
                case -1:
                    R = V;
                    G = pv;
                    B = qv;
                    break;

                default:
                    R = G = B = V; // Just pretend its black/white
                    break;
            }
        }
        // Clamp absorbs S or V above 1: V 1.2 gives 306, then 255. The (int) cast truncates, so
        // 0.5 gives 127.
        r = Clamp((int)(R * 255.0));
        g = Clamp((int)(G* 255.0));
        b = Clamp((int)(B * 255.0));
    }

    /// <summary>
    /// q2 is the top channel level and q1 the bottom, and each channel samples QqhToRgb at hues 120
    /// apart. Example: h 0, l 0.5, s 1 gives q2 1 and q1 0, with red read at 120, green at 0 and
    /// blue at 240, so (255, 0, 0).
    /// </summary>
    public static void HlsToRgb(double h, double l, double s, out byte r, out byte g, out byte b)
    {
        l = l.Clamp(0.0, 1.0);
        s = s.Clamp(0.0, 1.0);

        double q2;
        if (l <= 0.5)
            q2 = l * (1.0 + s);
        else
            q2 = l + s - (l * s);

        var q1 = 2.0 * l - q2;

        double tr, tg, tb;
        if (s == 0)
        {
            tr = l;
            tg = l;
            tb = l;
        }
        else
        {
            
            tr = QqhToRgb(q1, q2, h + 120);
            tg = QqhToRgb(q1, q2, h);
            tb = QqhToRgb(q1, q2, h - 120);
        }

        r = (byte)(tr * 0xff);
        g = (byte)(tg * 0xff);
        b = (byte)(tb * 0xff);
    }

    /// <summary>
    /// A trapezoid over one turn: it rises from q1 to q2 over 0 to 60, stays at q2 up to 180, falls
    /// back to q1 by 240, then stays at q1. The hue is shifted by at most one turn first.
    /// </summary>
    private static double QqhToRgb(double q1, double q2, double hue)
    {
        if (hue > 360) hue -= 360;
        else if (hue < 0) hue += 360;

        if (hue < 60) return q1 + (q2 - q1) * hue / 60.0; ;
        if (hue < 180) return q2;
        if (hue < 240) return q1 + (q2 - q1) * (240 - hue) / 60.0;
        return q1;
    }

    /// <summary>
    /// Channels from 0 to 255 become h in degrees [0, 360), with l and s from 0 to 1. Example:
    /// (255, 0, 0) gives l 0.5, s 1 and h = db - dg = 1 - 1 = 0.
    /// </summary>
    public static void RgbToHls(int r, int g, int b, out double h, out double l, out double s)
    {
        double R = r / 255.0; //Where RGB values = 0 ?255
        double G = g / 255.0; // "
        double B = b / 255.0; //Where RGB values = 0 ?255

        var max = R;
        if (max < G) max = G;
        if (max < B) max = B;

        var min = R;
        if (min > G) min = G;
        if (min > B) min = B;

        var diff = max - min;

        l = ((max + min) / 2.0);

        // Channels that are nearly equal are treated as gray, with saturation 0 and hue set to 0.
        if (Math.Abs(diff) < 0.00001)
        {
            s = 0;
            h = 0; // H is really undefined
        }
        else
        {
            if ((l <= 0.5))
                s = diff / (max + min);
            else
                s = diff / (2 - max - min);
        
            double dr = ((max - R) / diff);
            double dg = ((max - G) / diff);
            double db = ((max - B) / diff);

            if (R == max) h = db - dg;
            else if (G == max) h = (2.0 + dr) - db;
            else h = (4.0 + dg) - dr;

            h *= 60;
            // The red branch can go negative: (255, 0, 128) gives 0.498 - 1 = -0.502, which times
            // 60 is about -30.1 and wraps to 329.9.
            if (h < 0.0) h += 360.0;
        }
    }

    private static byte Clamp(int i)
    {
        if (i < 0) return 0;
        if (i > 255) return 255;
        return (byte)i;
    }

    /// <summary>
    /// The shifts act on uint, so 255 &lt;&lt; 24 fits as 0xFF000000 and the result reads
    /// 0xAARRGGBB.
    /// </summary>
    public static uint ToUInt(
        this Color color)
    {
        var a = (uint)color.A;
        var r = (uint)color.R;
        var g = (uint)color.G;
        var b = (uint)color.B;
        return Convert.ToUInt32(a << 24) | // alpha
               Convert.ToUInt32(r << 16) | // red
               Convert.ToUInt32(g << 8) | // green
               Convert.ToUInt32(b);
    }
}
