/*
 * Extends the geo-image export arguments with a numeric image identifier.
 */
using ELREVEX.Infrastructure.Geodesy;

namespace ELREVEX.Infrastructure.Commands
{
    public class ExportGeoImageDataArgs : ExportGeoImageArgs
    {
        public int ImageId { get; set; }
    }
}
