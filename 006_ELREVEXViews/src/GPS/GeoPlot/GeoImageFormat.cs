using System;
using System.Windows.Media.Imaging;
using ELREVEX.Infrastructure.Geodesy;

namespace ELREVEX.Views.GPS.GeoPlot;

/// <summary>
/// Image file formats by file extension: the save dialog's filter, the format of a chosen file
/// and the WPF encoder that writes it. A GeoTIFF is written by the TIFF encoder, with its
/// georeferencing in the frame's metadata.
/// </summary>
public static class GeoImageFormat
{
    public const string SupportedFileFilter =
        "PNG image (*.png)|*.png|GeoTIFF image (*.tif)|*.tif;*.tiff|JPEG image (*.jpg)|*.jpg;*.jpeg|Bitmap image (*.bmp)|*.bmp";

    public static GeoImageFormats FromExtension(string extension)
    {
        switch ((extension ?? string.Empty).TrimStart('.').ToLowerInvariant())
        {
            case "png": return GeoImageFormats.png;
            case "tif":
            case "tiff": return GeoImageFormats.tif;
            case "jpg":
            case "jpeg": return GeoImageFormats.jpg;
            case "bmp": return GeoImageFormats.bmp;
            default: return GeoImageFormats.none;
        }
    }

    public static BitmapEncoder GetEncoder(GeoImageFormats format)
    {
        switch (format)
        {
            case GeoImageFormats.png: return new PngBitmapEncoder();
            case GeoImageFormats.tif: return new TiffBitmapEncoder();
            case GeoImageFormats.jpg: return new JpegBitmapEncoder { QualityLevel = 90 };
            case GeoImageFormats.bmp: return new BmpBitmapEncoder();
            default: throw new NotSupportedException($"No support for image format: {format}");
        }
    }
}
