/*
 * Contract for a geo image overlay that holds a plot view, three WPF panels for the image, scale
 * and thumbnail layers, a projection, and one or more image models. Current visibility and desired
 * visibility are separate nullable booleans.
 */
using System.Windows;
using System.Windows.Controls;
using ELREVEX.Infrastructure;
using ELREVEX.Model;

namespace ELREVEX.Views.GPS.GeoPlot;

public interface IGeoImagePresentationModel
{
	IGeoPlotView View { get; set; }
	Panel ImageLayer { get; set; }
	Panel ScaleLayer { get; set; }
	Panel ThumbnailLayer { get; set; }
	IProjection Projection { get; set; }
	GeoBounds Bounds { get; }
	bool? IsVisible { get; set; }
	double Opacity { get; set; }
	bool? IsVisibilityDesired { get; set; }
	void UpdateView ();
	/// <summary>
	/// Both Load overloads return the interface type, so a call can be followed directly by another
	/// member access.
	/// </summary>
	IGeoImagePresentationModel Load (GeoImageType imageType);
	void SetVisibility (bool? isVisibilityDesired, bool giveCompatibilityWarning, bool allowProjectionChange);
	void RemoveImages ();
	void AddGeoImage (IGeoImageModel geoImageModel);
	bool AllowMultipleImages { get; set; }
	bool IsLoaded { get; }
	int ImageCount { get; }
	IMultiGeoImageModel MultiGeoImageModel { get; set; }
	bool HasCommonScale { get; set; }
	IGeoImagePresentationModel Load ();
	void BindProperty (DependencyProperty targetProperty, DependencyObject sourceObject, DependencyProperty sourceProperty);
	void RerenderAll ();
}
