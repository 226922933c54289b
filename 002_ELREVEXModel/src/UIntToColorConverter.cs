/*
 * Converts between a packed 32-bit colour and a SolidColorBrush for WPF bindings. Alpha sits in
 * the top byte, then blue and green, with red in the low byte. For example, 0xFF0000FF unpacks to
 * alpha 255 and red 255, which is opaque red. Input that cannot become a UInt32 yields a black
 * brush, and ConvertBack packs the brush's colour in the same layout.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace ELREVEX.Model
{
    [ValueConversion(typeof(UInt32), typeof(SolidColorBrush))]
    public class UIntToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try {
                UInt32 packedColor = System.Convert.ToUInt32(value);
                byte a = (byte)((packedColor & 0xff000000) >> 24);
                byte b = (byte)((packedColor & 0x00ff0000) >> 16);
                byte g = (byte)((packedColor & 0x0000ff00) >> 8);
                byte r = (byte)((packedColor & 0x000000ff));
                // Color.FromArgb takes parameters (a, r, g, b); ConvertBack packs bytes in the
                // same layout.
                return new SolidColorBrush(Color.FromArgb(a, r, g, b));
            }
            catch (Exception) {
                return new SolidColorBrush(Colors.Black);
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Color color = ((SolidColorBrush)value).Color;

            return
                color.R |
                ((uint)color.G << 8) |
                ((uint)color.B << 16) |
                ((uint)color.A << 24);

        }
    }
}
