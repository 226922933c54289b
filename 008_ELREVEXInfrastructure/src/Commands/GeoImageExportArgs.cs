/*
 * Names one image identifier and its output file path for a single geo-image export.
 */
using ELREVEX.Infrastructure.Progress;

namespace ELREVEX.Infrastructure.Commands
{
    public class GeoImageExportArgs : ProgressReportSetupArgs
    {
        public int ImageId { get; set; }
        public string FilePath { get; set; } = null!;
    }
}
