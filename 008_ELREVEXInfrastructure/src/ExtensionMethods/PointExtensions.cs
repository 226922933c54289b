/*
 * Geometry helpers on WPF Points, used by screen code: coordinate swapping, bounds tests,
 * distances and a signed angle. Point is a struct, so p1 is passed by value while p2 is passed by
 * ref where a swap must write back. IsInBounds and IsInExtendedBounds build on the IsBetween and
 * Hypotenuse helpers from DoubleExtensions.
 */
using System;
using System.Windows;

namespace ELREVEX.Infrastructure.ExtensionMethods
{
    public static class PointExtensions
    {
        /// <summary>
        /// p1 is a copy, so the caller's p1 is unchanged and the returned Point must be used, e.g.
        /// p1 (1,5) and p2 (3,7) give p2 (1,7) and return (3,5).
        /// </summary>
        public static Point SwapX(this Point p1, ref Point p2)
        {
            var x = p2.X;
            p2.X = p1.X;
            p1.X = x;
            return p1;
        }

        public static Point SwapY(this Point p1, ref Point p2)
        {
            var y = p2.Y;
            p2.Y = p1.Y;
            p1.Y = y;
            return p1;
        }

        public static bool IsInBounds(this Point p, double width, double height)
        {
            return p.X.IsBetween(0, width) && p.Y.IsBetween(0, height);
        }

        /// <summary>
        /// Pads each axis by half the gap between the diagonal h and that side, so a region sized
        /// to the diagonal surrounds the area.
        /// </summary>
        public static bool IsInExtendedBounds(this Point p, double width, double height, double margin = 100)
        {
            var h = DoubleExtensions.Hypotenuse(width, height);
            var xpad = (h - width) / 2;
            var ypad = (h - height) / 2;
            // Example: width 300, height 400 and h of 500 give xpad 100 and ypad 50, so X must lie
            // in -100..400 and Y in -50..450.
            return p.X.IsBetween(-xpad, width + xpad) && p.Y.IsBetween(-ypad, height + ypad);
        }

        public static double Distance(this Point fromPoint, Point toPoint)
        {
            var dX = (fromPoint.X - toPoint.X);
            var dY = (fromPoint.Y - toPoint.Y);
            return Math.Sqrt(dX * dX + dY * dY);
        }

        /// <summary>
        /// Skips the square root, so it suits comparing distances; ordering is the same as
        /// Distance.
        /// </summary>
        public static double DistanceSquared(this Point fromPoint, Point toPoint)
        {
            return Math.Pow(fromPoint.X - toPoint.X, 2) + Math.Pow(fromPoint.Y - toPoint.Y, 2);
        }

        /// <param name="p1">Origin point</param>
        /// <param name="p2">Destination point</param>
        /// <returns>Angle in radians </returns>
        public static double AngleTo(this Point p1, Point p2)
        {
            // https://stackoverflow.com/questions/2676719/calculating-the-angle-between-the-line-defined-by-two-points

            var det = p1.X * p2.Y - p2.X * p1.Y;
            var dot = p1.X * p2.X + p1.Y * p2.Y;

            // Treats both points as vectors from (0,0) and returns their signed angle in radians,
            // positive counterclockwise in maths axes. For example, (1,0) to (0,1) gives det 1 and
            // dot 0, so π/2.
            return Math.Atan2(det, dot);
        }

        /// <summary>
        /// NOTE: **NOT WORKING**
        /// https://stackoverflow.com/questions/19113302/find-the-angle-between-three-points-from-n-dimensional-space
        /// </summary>
        public static double AngleBetween(this Point p1, Point p2, Point p3)
        {
            var det = (p2.X - p1.X) * (p3.Y - p1.Y) - (p3.X - p1.X) * (p2.Y - p1.Y);
            var dot = (p2.X - p1.X) * (p3.X - p1.X) + (p2.Y - p1.Y) * (p3.Y - p1.Y);

            return Math.Atan2(det, dot);
        }
    }
}
