/*
 * Dialog contract with a parameterless Show and settable geographic bounds.
 */
using System.Windows;
using ELREVEX.Infrastructure;

namespace ELREVEX.Views.GPS.DownloadGeoImage;

public interface IDownloadGeoImageDialog
{
	void Show ();
	GeoBounds Bounds { get; set; }
}
