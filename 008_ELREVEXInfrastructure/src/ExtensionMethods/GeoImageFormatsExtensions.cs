/*
 * Converts the geodesy image format enum to the matching MagicScaler FileFormat, used to pick an
 * encoder.
 */
using ELREVEX.Infrastructure.Geodesy;
using PhotoSauce.MagicScaler;

namespace ELREVEX.Infrastructure.ExtensionMethods;

public static class GeoImageFormatsExtensions
{
    public static FileFormat ToMagicScalerFileFormat(this GeoImageFormats fileFormat)
    {
        switch (fileFormat)
        {
            case GeoImageFormats.bmp:
                return FileFormat.Bmp;
            case GeoImageFormats.jpg:
                return FileFormat.Jpeg;
            case GeoImageFormats.png:
                return FileFormat.Png;
            case GeoImageFormats.tif:
                return FileFormat.Tiff;
            // An explicit none becomes Unknown, while any value not listed here falls back to Png
            // in the default branch.
            case GeoImageFormats.none:
                return FileFormat.Unknown;
            default:
                return FileFormat.Png;
        }
    }
}
