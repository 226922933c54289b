namespace ELREVEX.Infrastructure.Geodesy
{
    /// <summary>
    /// Defines the maths for basic geo operations. 
    /// </summary>
    public interface IGeoCalculator
    {
        /// <summary>
        /// Given a starting place, bearing, and distance, calculate the end point.
        /// </summary>
        /// <param name="d">The distance.</param>
        /// <param name="brng">The BRNG.</param>
        /// <param name="lat1">The latitude1.</param>
        /// <param name="lon">The lon.</param>
        /// <returns>The IntermediatePoint</returns>
        GeoPoint PointAtADistanceAlongABearing(double d, double brng, double lat1, double lon);

        /// <summary>
        /// Given a starting place, bearing, and distance, calculate the end point.
        /// </summary>
        /// <param name="point">The starting point.</param>
        /// <param name="brng">The compass bearing.</param>
        /// <param name="distance">The distance.</param>
        /// <returns>The IntermediatePoint</returns>
        GeoPoint PointAtADistanceAlongABearing(GeoPoint point, double brng, double distance);

        /// <summary>
        /// IBearings the specified point1.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        /// <returns>Returns Bearing double</returns>
        double Bearing(
            GeoPoint start, GeoPoint end);

        /// <summary>
        /// Crosses the tack error.
        /// </summary>
        /// <param name="A">A.</param>
        /// <param name="B">The b.</param>
        /// <param name="D">The d.</param>
        /// <param name="HeadingD">The heading d.</param>
        /// <returns>Returns Distance double</returns>
        double XTE(GeoPoint A, GeoPoint B, GeoPoint D, double HeadingD);

        /// <summary>
        /// DistanceTo the specified point1.
        /// </summary>
        /// <param name="point1">The point1.</param>
        /// <param name="point2">The point2.</param>
        /// <returns>DInstance</returns>
        double Distance(GeoPoint point1, GeoPoint point2);

        /// <summary>
        /// IntermediatePoints the specified f.
        /// </summary>
        /// <param name="f">The f.</param>
        /// <param name="point1">The point1.</param>
        /// <param name="point2">The point2.</param>
        /// <returns>Intermediate Point</returns>
        GeoPoint IntermediatePoint(double f, GeoPoint point1, GeoPoint point2);

        /// <summary>
        /// MPSs to kt.
        /// </summary>
        /// <param name="mps">The mps.</param>
        /// <returns>Knots</returns>
        double MetersPerSecondToKnots(double mps);
    }
}
