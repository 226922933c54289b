using System;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Geodesy;

namespace ELREVEX.Views.GPS;

/// <summary>
/// Presentation-layer implementation of <see cref="IMapMeasurement"/>: dispatches to Universal Transverse Mercator grid-north geometry when the
/// active projection calls for it, and otherwise to the geodesic calculator.
/// <para>
/// It decides between Grid North and True North from the projection type; it only routes,
/// never draws.
/// </para>
/// </summary>
public class MapMeasurement : IMapMeasurement
{
    private readonly IGeoCalculator _geoCalculator;

    public MapMeasurement(IGeoCalculator geoCalculator)
    {
        _geoCalculator = geoCalculator ?? throw new ArgumentNullException ( nameof ( geoCalculator ) );
    }

    public bool IsGridNorth(IProjection projection)
    {
        // A null projection is treated as true-north geometry, so every method below falls back to
        // the geodesic calculator.
        if (projection == null)
            return false;

        return projection.ProjectionType == ProjectionTypes.Utm;
    }

    public double Distance(IProjection projection, GeoPoint a, GeoPoint b)
    {
        if (!IsGridNorth(projection))
            return _geoCalculator.Distance(a, b);

        return UtmGeometry.Distance(a, b);
    }

    public double Bearing(IProjection projection, GeoPoint a, GeoPoint b)
    {
        if (!IsGridNorth(projection))
            return _geoCalculator.Bearing(a, b);

        return UtmGeometry.GridBearing(a, b);
    }

    public GeoPoint PointAtDistance(IProjection projection, GeoPoint start, double displayBearing, double meters)
    {
        if (!IsGridNorth(projection))
            return _geoCalculator.PointAtADistanceAlongABearing(start, displayBearing, meters);

        // Grid north offsets east by sin and north by cos of the bearing. For 90° and 100 m, the
        // offset is +100 east and 0 north.
        var radians = displayBearing * Math.PI / 180.0;
        return start.OffsetUtm(meters * Math.Sin(radians), meters * Math.Cos(radians));
    }

    /// <summary>
    /// Converts a true bearing to its display form.
    /// <para>
    /// In Grid North the display form is relative to <b>grid north at the point</b>, so a bearing
    /// that is <i>straight</i> (a true-north meridian) at <paramref name="at"/> shows as
    /// <b><i>not</i></b> zero — it shows the local <b>convergence angle ( γ )</b>:
    /// <tt>display = true + γ</tt>. In True North the display form is the true bearing, unchanged.
    /// </para>
    /// </summary>
    public double TrueToDisplayBearing(IProjection projection, GeoPoint at, double trueBearing)
    {
        if (!IsGridNorth(projection))
            return trueBearing;

        // Shift by the convergence angle γ at the point to express the bearing relative to grid
        // north rather than true north.
        return trueBearing + at.UtmGridConvergence();
    }

    /// <summary>
    /// Converts a display bearing (grid or true, per the projection) back to a true bearing — the
    /// inverse of <see cref="TrueToDisplayBearing(IProjection,GeoPoint,double)"/>. In Grid North
    /// this removes the convergence angle <c>γ</c>: <tt>true = display - γ</tt>. In True North the
    /// display form is the true bearing, so it is returned unchanged. Used to turn UTM grid
    /// azimuths the user enters back into the true bearing used to compute latitude/longitude.
    /// </summary>
    public double DisplayToTrueBearing(IProjection projection, GeoPoint at, double displayBearing)
    {
        if (!IsGridNorth(projection))
            return displayBearing;

        // Undo the convergence shift applied by TrueToDisplayBearing().
        return displayBearing - at.UtmGridConvergence();
    }

    /// <summary>
    /// Converts a display bearing to a grid bearing.
    /// <para>
    /// In Grid North, the display bearing and grid bearing are the same thing, so this is an
    /// identity. In True North, the display bearing is true north, so the result is shifted by
    /// the convergence angle <c>γ</c> to reach the grid.
    /// </para>
    /// </summary>
    public double DisplayToGridBearing(IProjection projection, GeoPoint at, double displayBearing)
    {
        // Note the sign is the reverse of TrueToDisplayBearing, so grid = true + γ holds in both
        // directions: display 10° with γ = 2° gives grid 12°.
        if (!IsGridNorth(projection))
            return displayBearing + at.UtmGridConvergence();

        return displayBearing;
    }

    /// <summary>
    /// Converts a grid bearing to a display bearing (the inverse of <see cref="DisplayToGridBearing"/>).
    /// </summary>
    public double GridToDisplayBearing(IProjection projection, GeoPoint at, double gridBearing)
    {
        // Inverse of the conversion above: grid 12° with γ = 2° gives display 10°.
        if (!IsGridNorth(projection))
            return gridBearing - at.UtmGridConvergence();

        return gridBearing;
    }
}
