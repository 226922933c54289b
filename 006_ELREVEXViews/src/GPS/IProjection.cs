/*
 * Contract for converting between GeoPoint and WPF Point under a scale, origin and offset, with
 * change notification through INotifyPropertyChanged; IProjectionContext exposes a projection
 * read-only.
 */
using System.ComponentModel;
using System.Windows;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Geodesy;

namespace ELREVEX.Views.GPS;

//an interface for the projection classes
public interface IProjection : INotifyPropertyChanged
{
	ProjectionTypes ProjectionType { get; }
	double Scale { get; set; }
	double DegreesPerPixel { get; }
	double MetersToPixels (double metres);
	double PixelsToMeters (double pixels);
	double MetersPerPixel { get; }
	double MinScale { get; set; }
	Point Offset { get; }
	GeoPoint Origin { get; set; }
	double MaxScale { get; set; }
	/// <summary>
	/// When called with no arguments, Initialize receives lat 0 and lon 0.
	/// </summary>
	void Initialize (double lat = 0, double lon = 0);
	Point ToPoint (GeoPoint geoPoint);
	GeoPoint ToGeoPoint (Point point);
	/// <summary>
	/// The interface holds no view size, so each method that depends on it takes width and height
	/// from the caller.
	/// </summary>
	void SetCenter (GeoPoint centerGeoPosition, double viewWidth, double viewHeight);
	void ShiftOrigin (double shiftX, double shiftY);
	bool SetFromBounds (GeoBounds bounds, double viewWidth, double viewHeight, bool allowScaleChange = true);
	GeoBounds CalcGeoBounds (double plotWidth, double plotHeight);
	GeoPoint GetViewGeoCenter (double viewWidth, double viewHeight);
	double Distance (GeoPoint a, GeoPoint b);
}

public interface IProjectionContext
{
	IProjection Projection { get; }
}
