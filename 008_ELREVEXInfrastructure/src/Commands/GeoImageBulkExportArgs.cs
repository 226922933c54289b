/*
 * Names an image type string and a target folder for a bulk geo-image export.
 */
using ELREVEX.Infrastructure.Progress;

namespace ELREVEX.Infrastructure.Commands
{
    public class GeoImageBulkExportArgs : ProgressReportSetupArgs
    {
        public string ImageType { get; set; } = null!;
        public string FolderPath { get; set; } = null!;
    }
}
