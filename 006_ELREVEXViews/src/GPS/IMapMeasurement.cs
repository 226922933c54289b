/*
 * Measurement contract in which each method takes the projection as its first argument and
 * bearings appear in display, true and grid frames.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Geodesy;

namespace ELREVEX.Views.GPS;

public interface IMapMeasurement
{
    bool IsGridNorth (IProjection projection);
    double Distance (IProjection projection, GeoPoint a, GeoPoint b);
    double Bearing (IProjection projection, GeoPoint a, GeoPoint b);
    GeoPoint PointAtDistance (IProjection projection, GeoPoint start, double displayBearing, double meters);
    /// <summary>
    /// Conversions come in pairs, True with Display and Display with Grid, so a true-to-grid
    /// conversion chains through display: DisplayToGridBearing(p, at, TrueToDisplayBearing(p, at,
    /// b)).
    /// </summary>
    double TrueToDisplayBearing (IProjection projection, GeoPoint at, double trueBearing);
    double DisplayToTrueBearing (IProjection projection, GeoPoint at, double displayBearing);
    double DisplayToGridBearing (IProjection projection, GeoPoint at, double displayBearing);
    double GridToDisplayBearing (IProjection projection, GeoPoint at, double gridBearing);
}
