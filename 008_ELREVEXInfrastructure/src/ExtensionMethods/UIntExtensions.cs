using System;
using System.Windows.Media;

namespace ELREVEX.Infrastructure.ExtensionMethods
{
    public static class UIntExtensions
    {
        public static Color ToColor(this uint uColor)
        {
            byte red, green, blue, alpha;

            // Decimal color value = AdjustedColor *                         // Given this equation,
            // { 2^24   for red   => So to get red, shift right 24 places,   =>  ((x & One byte of bits) * (2^24)) / 2^24 = x
            // { 2^16   for green => and mask with (byte.MaxValue) to get relevant bits, and divide that by 2^24 at the end
            // { 2^8    for blue,
            // { 2^0    for alpha

            alpha = (byte) (uColor >> 24 & byte.MaxValue);
            red = (byte) (uColor >> 16 & byte.MaxValue);
            green = (byte) (uColor >> 8 & byte.MaxValue);
            blue = (byte) (uColor & byte.MaxValue);
            return Color.FromArgb(alpha, red, green, blue);
        }
    }
}
