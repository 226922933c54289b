/*
 * Maps geographic coordinates onto screen pixels with a flat linear projection. Scale is degrees
 * per pixel, Origin is the geographic point at the top-left pixel, and UpdateOffset turns those
 * two into a pixel Offset used by ToPoint and ToGeoPoint. SetCenter, ShiftOrigin and SetFromBounds
 * move the view by rewriting Origin, and SetFromBounds can also change Scale. CalcGeoBounds and
 * GetViewGeoCenter read the visible area back from the same two values. Latitude is negated
 * because screen Y grows downward.
 */
using System.ComponentModel;
using System.Windows;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Infrastructure.ExtensionMethods;

namespace ELREVEX.Views.GPS;

public class Projection : ProjectionBase, IProjection, INotifyPropertyChanged
{
    #region Constructor
    public Projection ()
    {
        Initialize( 0, 0 );
        ProjectionType = ProjectionTypes.Naive;
        // Zoom limits and the starting scale are given in meters and converted to degrees, since
        // Scale is held in degrees per pixel.
        MinScale = AngleExtensions.MetersToDegrees( 0.01 );
        MaxScale = AngleExtensions.MetersToDegrees( 150 );
        Scale = AngleExtensions.MetersToDegrees( 1 );
    }
    #endregion

    #region Misc methods
    public double DegreesPerPixel => Scale;

    public override double MetersPerPixel => AngleExtensions.DegreesToMeters( Scale );
    #endregion

    #region Conversions

    public Point ToPoint ( GeoPoint geoPoint )
    {
        if ( geoPoint == null || !geoPoint.IsValid() )
        {
            // Null or invalid points map to (-1, -1), just off the top-left corner of the view.
            return new Point( -1, -1 );
        }

        // With the Offset from UpdateOffset, Origin lands on (0, 0): for example, Scale 0.01 and
        // Origin (45, -75) put (44.9, -74.9) at pixel (10, 10).
        return new Point( geoPoint.Longitude / Scale + Offset.X, geoPoint.Latitude * -1 / Scale + Offset.Y );
    }

    public GeoPoint ToGeoPoint ( Point point )
    {
        double latitude = ( point.Y - Offset.Y ) * Scale * -1;
        double longitude = ( point.X - Offset.X ) * Scale;
        return new GeoPoint( latitude, longitude );
    }

    public double Distance ( GeoPoint a, GeoPoint b )
    {
        return a.Distance( b );
    }

    public void SetCenter ( GeoPoint centerGeoPosition, double viewWidth, double viewHeight )
    {
        double height = viewHeight * Scale;
        double width = viewWidth * Scale;

        // Origin sits half a view north and half a view west of the center; Scale 0.001 with an
        // 800 by 600 view around (45, -75) gives Origin (45.3, -75.4).
        Origin = new GeoPoint( centerGeoPosition.Latitude + ( height / 2.0 ), centerGeoPosition.Longitude - ( width / 2.0 ) );
    }

    public void ShiftOrigin ( double shiftX, double shiftY )
    {
        // Positive shiftY moves the origin north and positive shiftX moves it east, with pixel
        // counts converted through Scale.
        Origin = new GeoPoint( Origin.Latitude + ( shiftY * Scale ), Origin.Longitude + ( shiftX * Scale ) );
    }

    public bool SetFromBounds ( GeoBounds bounds, double viewWidth, double viewHeight, bool allowScaleChange = true )
    {
        if ( !bounds.IsValid() )
        {
            return false;
        }

        if ( viewWidth < 0 || viewHeight < 0 )
        {
            return false;
        }

        double boundaryAspectRatio = bounds.Width / bounds.Height;
        double viewAspectRatio = viewWidth / viewHeight;


        if ( allowScaleChange )
        {
            // The limiting side sets the scale. For bounds 2° wide by 1° tall in an 800 by 600
            // view, the aspect ratios are 2 against 1.33, so width governs and Scale is 2 / 800 =
            // 0.0025, then 0.002875 after the 15% margin.
            Scale = viewAspectRatio > boundaryAspectRatio
                ? bounds.Height / viewHeight
                : bounds.Width / viewWidth;

            Scale *= 1.15;
        }

        // When allowScaleChange is false, the current scale is kept and the view is only recentred
        // on the bounds.
        SetCenter( bounds.CenterPoint(), viewWidth, viewHeight );
        return true;
    }

    public GeoBounds CalcGeoBounds ( double plotWidth, double plotHeight )
    {
        double width = plotWidth * Scale;
        double height = plotHeight * Scale;
        double top = Origin.Latitude;
        double left = Origin.Longitude;
        // Bounds run down and right from Origin, matching the top-left placement used by ToPoint.
        double bottom = Origin.Latitude - height;
        double right = Origin.Longitude + width;
        return new GeoBounds( top, left, bottom, right );
    }

    public GeoPoint GetViewGeoCenter ( double viewWidth, double viewHeight )
    {
        double width = viewWidth * Scale;
        double height = viewHeight * Scale;
        double latitude = Origin.Latitude - height / 2.0;
        double longitude = Origin.Longitude + width / 2.0;
        return new GeoPoint( latitude, longitude );
    }
    #endregion Conversions

    #region Overrides
    protected override void UpdateOffset ()
    {
        // Chosen so that the Origin coordinates map to pixel (0, 0) in ToPoint.
        Offset = new Point( -Origin.Longitude / Scale, Origin.Latitude / Scale );
    }
    #endregion Overrides
}
