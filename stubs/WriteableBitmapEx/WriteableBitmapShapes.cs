// Stands in for WriteableBitmapEx: Clear, DrawLine, DrawPolyline and FillPolygon on a
// WriteableBitmap.
using System;
using System.Collections.Generic;

namespace System.Windows.Media.Imaging
{
    public static partial class WriteableBitmapExtensions
    {
        public static unsafe void Clear(this WriteableBitmap bmp, Color color)
        {
            int col = ConvertColor(color);
            using (var context = bmp.GetBitmapContext())
            {
                int* pixels = context.Pixels;
                for (int i = 0; i < context.Length; i++)
                    pixels[i] = col;
            }
        }

        public static void DrawLine(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, Color color, Rect? clipRect = null)
        {
            bmp.DrawLine(x1, y1, x2, y2, ConvertColor(color), clipRect);
        }

        /// <summary>
        /// A one pixel line; the part outside the bitmap, or outside clipRect when given, is not drawn.
        /// </summary>
        public static unsafe void DrawLine(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, int color, Rect? clipRect = null)
        {
            using (var context = bmp.GetBitmapContext())
            {
                DrawLine(context, x1, y1, x2, y2, color, clipRect);
            }
        }

        /// <summary>Lines joining the points, given as x,y pairs.</summary>
        public static void DrawPolyline(this WriteableBitmap bmp, int[] points, int color)
        {
            using (var context = bmp.GetBitmapContext())
            {
                for (int i = 2; i + 1 < points.Length; i += 2)
                    DrawLine(context, points[i - 2], points[i - 1], points[i], points[i + 1], color, null);
            }
        }

        /// <summary>
        /// Fills the polygon given as x,y pairs (the last pair repeating the first closes it), by
        /// the even-odd rule. With doAlphaBlend false the fill colour replaces the pixels.
        /// </summary>
        public static unsafe void FillPolygon(this WriteableBitmap bmp, int[] points, int color, bool doAlphaBlend = false)
        {
            using (var context = bmp.GetBitmapContext())
            {
                int w = context.Width, h = context.Height;
                int* pixels = context.Pixels;
                int n = points.Length / 2;
                if (n < 3)
                    return;
                int yMin = h, yMax = 0;
                for (int i = 0; i < n; i++)
                {
                    yMin = Math.Min(yMin, points[2 * i + 1]);
                    yMax = Math.Max(yMax, points[2 * i + 1]);
                }
                yMin = Math.Max(yMin, 0);
                yMax = Math.Min(yMax, h - 1);
                var crossings = new List<int>();
                for (int y = yMin; y <= yMax; y++)
                {
                    crossings.Clear();
                    double scanY = y + 0.5;
                    for (int i = 0; i < n; i++)
                    {
                        int j = (i + 1) % n;
                        double ya = points[2 * i + 1], yb = points[2 * j + 1];
                        if ((ya <= scanY && yb > scanY) || (yb <= scanY && ya > scanY))
                        {
                            double xa = points[2 * i], xb = points[2 * j];
                            crossings.Add((int)Math.Round(xa + (scanY - ya) * (xb - xa) / (yb - ya)));
                        }
                    }
                    crossings.Sort();
                    for (int k = 0; k + 1 < crossings.Count; k += 2)
                    {
                        int xs = Math.Max(crossings[k], 0), xe = Math.Min(crossings[k + 1], w - 1);
                        for (int x = xs; x <= xe; x++)
                            pixels[y * w + x] = doAlphaBlend ? Blend(pixels[y * w + x], color) : color;
                    }
                }
            }
        }

        private static unsafe void DrawLine(BitmapContext context, int x1, int y1, int x2, int y2, int color, Rect? clipRect)
        {
            int w = context.Width, h = context.Height;
            int* pixels = context.Pixels;
            int xMin = 0, yMin = 0, xMax = w - 1, yMax = h - 1;
            if (clipRect.HasValue && !clipRect.Value.IsEmpty)
            {
                var r = clipRect.Value;
                xMin = Math.Max(xMin, (int)r.X);
                yMin = Math.Max(yMin, (int)r.Y);
                xMax = Math.Min(xMax, (int)(r.X + r.Width) - 1);
                yMax = Math.Min(yMax, (int)(r.Y + r.Height) - 1);
            }

            if (xMin > xMax || yMin > yMax || !ClipToRect(ref x1, ref y1, ref x2, ref y2, xMin, yMin, xMax, yMax))
                return;

            int dx = Math.Abs(x2 - x1), dy = -Math.Abs(y2 - y1);
            int sx = x1 < x2 ? 1 : -1, sy = y1 < y2 ? 1 : -1;
            int err = dx + dy;
            int x = x1, y = y1;
            while (true)
            {
                if (x >= xMin && x <= xMax && y >= yMin && y <= yMax)
                    pixels[y * w + x] = color;
                if (x == x2 && y == y2)
                    break;
                int e2 = 2 * err;
                if (e2 >= dy) { err += dy; x += sx; }
                if (e2 <= dx) { err += dx; y += sy; }
            }
        }

        /// <summary>
        /// Liang-Barsky: cuts the line to the rectangle, so a line far outside the bitmap costs no
        /// more than its visible part; false when nothing of it is inside.
        /// </summary>
        private static bool ClipToRect(ref int x1, ref int y1, ref int x2, ref int y2, int xMin, int yMin, int xMax, int yMax)
        {
            double t0 = 0, t1 = 1;
            double dx = (double)x2 - x1, dy = (double)y2 - y1;
            double[] p = { -dx, dx, -dy, dy };
            double[] q = { (double)x1 - xMin, (double)xMax - x1, (double)y1 - yMin, (double)yMax - y1 };
            for (int i = 0; i < 4; i++)
            {
                if (p[i] == 0)
                {
                    if (q[i] < 0) return false;
                    continue;
                }
                double t = q[i] / p[i];
                if (p[i] < 0) t0 = Math.Max(t0, t);
                else t1 = Math.Min(t1, t);
                if (t0 > t1) return false;
            }
            double ox = x1, oy = y1;
            x1 = (int)Math.Round(ox + t0 * dx);
            y1 = (int)Math.Round(oy + t0 * dy);
            x2 = (int)Math.Round(ox + t1 * dx);
            y2 = (int)Math.Round(oy + t1 * dy);
            return true;
        }

        private static int Blend(int dest, int src)
        {
            int sa = (src >> 24) & 0xFF;
            int inv = 255 - sa;
            int a = sa + ((((dest >> 24) & 0xFF) * inv) >> 8);
            int r = ((src >> 16) & 0xFF) + ((((dest >> 16) & 0xFF) * inv) >> 8);
            int g = ((src >> 8) & 0xFF) + ((((dest >> 8) & 0xFF) * inv) >> 8);
            int b = (src & 0xFF) + (((dest & 0xFF) * inv) >> 8);
            return (a << 24) | (r << 16) | (g << 8) | b;
        }
    }
}
