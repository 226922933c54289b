using System;
using System.Windows;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Geodesy;

namespace ELREVEX.Views.GPS.GeoPlot
{
    /// <summary>
    ///     Projection-aware grid geometry: pixel size from the grid's corner
    ///     displacements, and side lengths (metres) from the reticule's
    ///     corners.  Both go through the projection (<c>ToPoint</c> /
    ///     <c>ToGeoPoint</c>), so the grid box follows whatever projection
    ///     is in use.
    /// </summary>
    /// <remarks>
    ///     Distances go through <see cref="UtmGeometry.Distance" /> and
    ///     offsets through <see cref="GeoPoint" />'s UTM offset.
    /// </remarks>
    internal static class GuideGridGeometry
    {
        /// <summary>
        ///     Pixel size of the grid box for the given start + size in metres,
        ///     at the given grid-frame bearing: the host lengths of the width
        ///     leg (perpendicular to the bearing) and the height leg (along it).
        /// </summary>
        public static (double width, double height) GridPixelSize(
            IProjection     proj,
            GeoPoint        start,
            double          widthMeters,
            double          heightMeters,
            double          gridBearingDegrees)
        {
            double bRadians = gridBearingDegrees * Math.PI / 180;

            Point pStart = proj.ToPoint(start);

            // The width leg is measured a quarter turn clockwise from the bearing, and the height
            // leg along the bearing.
            Point pWidthEnd = proj.ToPoint(OffsetMeters(start, widthMeters,  bRadians + Math.PI / 2));
            Point pSqueeze  = proj.ToPoint(OffsetMeters(start, heightMeters, bRadians));

            // Sizes are pixel lengths, so a rotated box keeps its true side lengths rather than
            // its bounding box.
            return ((pWidthEnd - pStart).Length, (pSqueeze - pStart).Length);
        }

        /// <summary>
        ///     Width and height in metres of the reticule's box: the distances
        ///     from its top-left corner to its top-right and bottom-left corners
        ///     on the host.
        /// </summary>
        public static (double width, double height) GridMetersFromReticule(IProjection proj, GuideGridReticule reticule)
        {
            // These corners are read without any pan shift; the result is a pair of lengths, not a
            // position.
            GeoPoint topLeft = proj.ToGeoPoint(reticule.BoxToHost(new Point(0, 0)));
            GeoPoint topRight = proj.ToGeoPoint(reticule.BoxToHost(new Point(reticule.Width, 0)));
            GeoPoint bottomLeft = proj.ToGeoPoint(reticule.BoxToHost(new Point(0, reticule.Height)));

            return (Dist(topLeft, topRight), Dist(topLeft, bottomLeft));
        }

        private static double Dist(GeoPoint a, GeoPoint b) => UtmGeometry.Distance(a, b);

        public static GeoPoint OffsetMeters(GeoPoint p, double meters, double radians)
            => p.OffsetUtm(meters * Math.Sin(radians), meters * Math.Cos(radians));
    }
}
