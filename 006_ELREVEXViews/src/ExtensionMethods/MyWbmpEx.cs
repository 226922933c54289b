/*
 * Draws one-pixel lines into a WriteableBitmap whose rows wrap vertically. GetPixelsIndex folds
 * any y into the bitmap's height. DrawLineWrap steps along the line with integer error terms and
 * writes the colour straight into the locked pixel buffer, skipping columns outside an optional
 * horizontal clip range.
 */
using System.Windows;
using System.Windows.Media.Imaging;

namespace ELREVEX.Views.ExtensionMethods
{
    public static class MyWbmpEx
    {
        public static int GetPixelsIndex(int x, int y, int w, int h)
        {
            // C# % keeps the sign of y, so a negative result is shifted up by h: y=-1, h=100 gives
            // 99. x is not wrapped.
            int yy = y % h;
            if (yy < 0) yy += h;
            return yy * w + x;
        }

        public static unsafe void DrawLineWrap(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, int color, Rect? clipRect = null)
        {
            using (var context = bmp.GetBitmapContext())
            {
                int w = context.Width, h = context.Height;
                int* pixels = context.Pixels;
                // Only the rect's X range is used. Without a rect, the check keeps x inside the
                // bitmap's columns.
                int clip0 = 0, clip1 = w;
                if (clipRect.HasValue)
                {
                    var r = clipRect.Value;
                    clip0 = (int)r.X;
                    clip1 = (int)(r.X + r.Width);
                    // actually clip some more, but tricky to do with this algorithm
                }

                int dx = x2 - x1; int dy = y2 - y1;
                int ax = 0; if (dx < 0) { dx = -dx; ax = -1; } else if (dx > 0) ax = 1;
                int ay = 0; if (dy < 0) { dy = -dy; ay = -1; } else if (dy > 0) ay = 1;
                int x, y;
                int MajorStepX, MajorStepY, AbsMinor, AbsMajor;
                // When dx equals dy, the y axis is major, AbsMinor equals AbsMajor, and every step
                // is diagonal.
                if (dx > dy)
                {
                    MajorStepX = ax; MajorStepY = 0; AbsMajor = dx;
                    AbsMinor = dy;
                }
                else
                {
                    MajorStepX = 0; MajorStepY = ay; AbsMajor = dy;
                    AbsMinor = dx;
                }
                x = x1; y = y1;
                // Starting the error at half the major length centres the minor steps: (0,0) to
                // (4,2) plots (0,0), (1,0), (2,1), (3,1), (4,2).
                int AdvanceAmt = AbsMajor >> 1;
                if (x < clip1 && x >= clip0)
                    pixels[GetPixelsIndex(x, y, w, h)] = color;
                for (int i = 0; i < AbsMajor; i++)
                {
                    AdvanceAmt -= AbsMinor;
                    if (AdvanceAmt < 0)
                    {
                        AdvanceAmt += AbsMajor;
                        x += ax;
                        y += ay;
                    }
                    else
                    {
                        x += MajorStepX;
                        y += MajorStepY;
                    }
                    if (x < clip1 && x >= clip0)
                        pixels[GetPixelsIndex(x, y, w, h)] = color;
                }
            }
        }

    }
}
