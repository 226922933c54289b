/*
 * Base arguments for exporting a geo image to a file, adding image type, file format and path to
 * the inherited progress and cancellation members.
 */
using ELREVEX.Infrastructure.Geodesy;

namespace ELREVEX.Infrastructure.Commands
{
    public class ExportGeoImageArgs : BackgroundCommandArgs
    {
        public GeoImageType ImageType { get; set; }
        public GeoImageFormats FileFormat { get; set; }
        public string? FilePath { get; set; }

        public ExportGeoImageArgs()
        {
        }

        /// <summary>
        /// FileFormat defaults to GeoImageFormats.none when the caller does not choose one.
        /// </summary>
        public ExportGeoImageArgs(string filePath, GeoImageFormats fileFormat = GeoImageFormats.none)
        {
            FilePath = filePath;
            FileFormat = fileFormat;
        }
    }
}
