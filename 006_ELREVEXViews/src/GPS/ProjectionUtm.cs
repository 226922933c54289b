using System;
using System.Windows;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Model;
using Prism.Events;

namespace ELREVEX.Views.GPS;

/// <summary>
/// UTM projection where Scale is in metres per pixel, in the survey's UTM zone (kept by the zone
/// master, followed through UtmZoneChangedEvent). Screen X is easting and screen Y is the negated
/// true northing, so north is up on both sides of the equator. The zoom runs from 0.01 m to 150 m
/// per pixel, starting at 1 m, as in the geographic projection.
/// </summary>
public class ProjectionUtm : ProjectionBase, IProjection
{
    private int _zone;

    public ProjectionUtm(IUtmZoneMaster zoneMaster, IEventAggregator eventAggregator)
    {
        _zone = zoneMaster.UtmZone ?? 31;
        Initialize(0, 0);
        ProjectionType = ProjectionTypes.Utm;
        MinScale = 0.01;
        MaxScale = 150;
        Scale = 1;
        eventAggregator.GetEvent<UtmZoneChangedEvent>().Subscribe(OnUtmZoneChanged, ThreadOption.UIThread, true);
    }

    /// <summary>
    /// The UTM zone every point is projected into. Changing it keeps the origin on the same place
    /// of the earth.
    /// </summary>
    public int Zone
    {
        get => _zone;
        set
        {
            if (_zone == value) return;
            _zone = value;
            OnPropertyChanged();
            Origin = Origin;
        }
    }

    private void OnUtmZoneChanged(int? zone)
    {
        if (zone.HasValue)
            Zone = zone.Value;
    }

    public double DegreesPerPixel => Scale.MetersToDegrees();

    public override double MetersPerPixel => Scale;

    public Point ToPoint(GeoPoint geoPoint)
    {
        if (geoPoint == null || !geoPoint.IsValid())
        {
            return new Point(-1, -1);
        }

        var utm = geoPoint.ToZone(Zone);
        return new Point(utm.Easting / Scale + Offset.X, utm.TrueNorthing * -1 / Scale + Offset.Y);
    }

    public GeoPoint ToGeoPoint(Point point)
    {
        double trueNorthing = (point.Y - Offset.Y) * Scale * -1;
        double easting = (point.X - Offset.X) * Scale;
        return FromUtm(easting, trueNorthing);
    }

    public double Distance(GeoPoint a, GeoPoint b)
    {
        return a.ToZone(Zone).UtmDistance(b.ToZone(Zone));
    }

    public void SetCenter(GeoPoint centerGeoPosition, double viewWidth, double viewHeight)
    {
        var center = centerGeoPosition.ToZone(Zone);
        Origin = FromUtm(center.Easting - viewWidth * Scale / 2.0, center.TrueNorthing + viewHeight * Scale / 2.0);
    }

    public void ShiftOrigin(double shiftX, double shiftY)
    {
        var origin = Origin.ToZone(Zone);
        Origin = FromUtm(origin.Easting + shiftX * Scale, origin.TrueNorthing + shiftY * Scale);
    }

    public bool SetFromBounds(GeoBounds bounds, double viewWidth, double viewHeight, bool allowScaleChange = true)
    {
        if (!bounds.IsValid())
        {
            return false;
        }

        if (viewWidth < 0 || viewHeight < 0)
        {
            return false;
        }

        var nw = bounds.NorthWest.ToZone(Zone);
        var se = bounds.SouthEast.ToZone(Zone);
        double width = Math.Abs(se.Easting - nw.Easting);
        double height = Math.Abs(nw.TrueNorthing - se.TrueNorthing);

        if (allowScaleChange)
        {
            // As in the geographic projection: the limiting axis sets the scale, with a 15% margin.
            Scale = viewWidth / viewHeight > width / height
                ? height / viewHeight
                : width / viewWidth;

            Scale *= 1.15;
        }

        SetCenter(FromUtm((nw.Easting + se.Easting) / 2.0, (nw.TrueNorthing + se.TrueNorthing) / 2.0), viewWidth, viewHeight);
        return true;
    }

    public GeoBounds CalcGeoBounds(double plotWidth, double plotHeight)
    {
        // The UTM rectangle on screen is not a latitude/longitude rectangle, so the bounds take in
        // all four corners.
        GeoBounds bounds = new GeoBounds();
        bounds.UpdateBounds(ToGeoPoint(new Point(0, 0)));
        bounds.UpdateBounds(ToGeoPoint(new Point(plotWidth, 0)));
        bounds.UpdateBounds(ToGeoPoint(new Point(0, plotHeight)));
        bounds.UpdateBounds(ToGeoPoint(new Point(plotWidth, plotHeight)));
        bounds.UtmZone = Zone;
        return bounds;
    }

    public GeoPoint GetViewGeoCenter(double viewWidth, double viewHeight)
    {
        return ToGeoPoint(new Point(viewWidth / 2.0, viewHeight / 2.0));
    }

    protected override void UpdateOffset()
    {
        var origin = Origin.ToZone(Zone);
        Offset = new Point(-origin.Easting / Scale, origin.TrueNorthing / Scale);
    }

    /// <summary>
    /// A point from easting and true northing (northern northings carry the false northing).
    /// </summary>
    private GeoPoint FromUtm(double easting, double trueNorthing)
    {
        int absZone = Math.Abs(Zone);
        return trueNorthing >= UtmConvert.FalseNorthing
            ? new GeoPoint(absZone, easting, trueNorthing - UtmConvert.FalseNorthing)
            : new GeoPoint(-absZone, easting, trueNorthing);
    }
}
