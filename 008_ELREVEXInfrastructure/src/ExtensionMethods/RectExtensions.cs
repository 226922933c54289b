using System;
using System.Windows;

namespace ELREVEX.Infrastructure.ExtensionMethods
{
    public static class RectExtensions
    {
        // Per https://www.ucancode.net/Source_Code_Programming_Tutorial_FAQ/How_clip_line_within_rectangle_Graphic_rect_region_rectangle_t_rectangle-t-rectangle_clip_rectangle_t_EXAMPLE_VC_MFC_StepByStep.htm
        /// <summary>
        /// Note that in ClipLine, p1 and p2 are “out” parameters. On input, they represent the coordinates of the original line’s end-points. 
        /// When the function returns, however, the coordinates may have been changed to the end-points of the clipped line. If the original 
        /// line lies entirely outside the rectangle, then false is returned and the value of p1 and p2 are undefined. Therefore, it’s a serious
        /// error to pass a non-initialized structure as arguments to the ClipLine function.
        /// </summary>
        public static bool ClipLine(this Rect rect, ref Point pt1, ref Point pt2)
        {
            // The clipper works in a rectangle anchored at (0,0), so the points are shifted into
            // that frame and shifted back afterwards.
            Point topLeft = rect.TopLeft;

            pt1.Offset(-topLeft.X, -topLeft.Y);
            pt2.Offset(-topLeft.X, -topLeft.Y);

            // The points are written back even when this returns false, so callers must check the
            // result before using them.
            bool value = clipLine(rect.Size, ref pt1, ref pt2);

            pt1.Offset(topLeft.X, topLeft.Y);
            pt2.Offset(topLeft.X, topLeft.Y);
            return value;
        }
        // Based on an algorithm first presented in “Graphics Gems”, Academic Press, 1990.
        private static bool clipLine(Size size, ref Point p1, ref Point p2)
        {
            // Edges are Width-1 and Height-1, so a 10-wide rect keeps x from 0 to 9, pixel style,
            // not up to Right.
            Double right = size.Width - 1.0, bottom = size.Height - 1.0;
            // An empty or negative size always reports the line as outside.
            if (size.Width <= 0 || size.Height <= 0)
                return false;
            // Outcode: bit 1 left, 2 right, 4 above, 8 below. Two endpoints sharing a set bit lie
            // wholly on one outside side.
            Int32 c1 = // first end-point
                (p1.X < 0 ? 1 : 0) + // 1st bit: “left of” test
                (p1.X > right ? 2 : 0) + // 2nd bit: “right of” test
                (p1.Y < 0 ? 4 : 0) + // 3rd bit: “above” test
                (p1.Y > bottom ? 8 : 0); // 4th bit: “below” test
            Int32 c2 = // second end-point
                (p2.X < 0 ? 1 : 0) +
                (p2.X > right ? 2 : 0) +
                (p2.Y < 0 ? 4 : 0) +
                (p2.Y > bottom ? 8 : 0);
            // Clipping is only attempted when the line could cross the rect: not both inside and
            // not both past the same edge.
            if ((c1 & c2) == 0 && (c1 | c2) != 0)
            {
                // if both c1 & c2 == 0, then the line is completely in-bounds
                // if both c1 & c2 != 0, then the line is completely out-of-bounds
                // if (c1 & c2) != 0, then we know the whole line is not within
                // the bounds (i.e. at least one end-point is in one side’s out-
                // of-bounds region)
                // We check “(c1 | c2) != 0” in the “if” statement to make sure
                // that line is not completely in-bounds; we already know that it is
                // not completely out-of-bounds. Note 0 | 0 == 0.
                if ((c1 & (4 | 8)) > 0)
                {
                    // top or bottom: adjust y
                    Double y = (c1 & 4) > 0 ? 0 : bottom;
                    // (y – p1.y) / (p2.y – p1.y)
                    //  = (x_intercept – p1.x) / (p2.x – p1.x)
                    p1.X += (y - p1.Y) * (p2.X - p1.X) / (p2.Y - p1.Y);
                    // Only the x bits are recomputed, since y now sits on an edge.
                    p1.Y = y;
                    c1 = // recalculate x bits of c1
                        (p1.X < 0 ? 1 : 0) + (p1.X > right ? 2 : 0);
                }
                if ((c2 & (4 | 8)) > 0)
                {
                    // top or bottom: adjust y
                    Double y = (c2 & 4) > 0 ? 0 : bottom;
                    // p1 may already be moved, but it is still on the same line, so the slope
                    // stays right.
                    p2.X += (y - p2.Y) * (p2.X - p1.X) / (p2.Y - p1.Y);
                    p2.Y = y;
                    c2 = // recalculate x bits of c2
                        (p2.X < 0 ? 1 : 0) + (p2.X > right ? 2 : 0);
                }
                // Tested again because moving onto a horizontal edge may leave the line still
                // outside left or right.
                if ((c1 & c2) == 0 && (c1 | c2) != 0)
                {
                    // if both c1 & c2 == 0, then the line is completely in-bounds
                    // if both c1 & c2 != 0, then the line is completely out-of-bounds
                    // if (c1 & c2) != 0, then we know the whole line is not within
                    // the bounds (i.e. at least one end-point is in one side’s out-
                    // of-bounds region)
                    // We check “(c1 | c2) != 0” in the “if” statement to make sure
                    // that line is not completely in-bounds; we already know that it is
                    // not completely out-of-bounds. Note 0 | 0 == 0.
                    if ((c1 & (1 | 2)) > 0)
                    {
                        // left or right: adjust x
                        Double x = (c1 & 1) > 0 ? 0 : right;
                        // (x – p1.x) / (p2.x – p1.x)
                        //  = (y_intercept – p1.y) / (p2.y – p1.y)
                        p1.Y += (x - p1.X) * (p2.Y - p1.Y) / (p2.X - p1.X);
                        p1.X = x;
                        c1 = // recalculate c1
                            0; // x is in-bounds
                    }
                    if ((c2 & (1 | 2)) > 0)
                    {
                        // left or right: adjust x
                        Double x = (c2 & 1) > 0 ? 0 : right;
                        p2.Y += (x - p2.X) * (p2.Y - p1.Y) / (p2.X - p1.X);
                        p2.X = x;
                        c2 = // recalculate c2
                            0; // x is in-bounds
                    }
                }
            }
            // True only when both endpoints ended inside.
            return ((c1 | c2) == 0);
        }
    }
}
