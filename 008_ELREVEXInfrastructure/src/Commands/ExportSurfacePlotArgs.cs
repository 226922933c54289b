/*
 * Surface-plot export arguments that can be rebuilt from XML and carry the plot settings, the
 * exported region and UTM details on top of the base geo-image export fields.
 */
using ELREVEX.Infrastructure.Geodesy;
using System.IO;
using System.Xml.Serialization;

namespace ELREVEX.Infrastructure.Commands
{
    public class ExportSurfacePlotArgs : ExportGeoImageArgs
    {
        /// <summary>
        /// Defaults to true, so both new and deserialized instances are UTM unless told otherwise.
        /// </summary>
        public bool IsUtm { get; set; } = true;
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create instances in
        /// FromXml.
        /// </summary>
        public ExportSurfacePlotArgs()
        {
        }

        public SurfacePlotArgs? SurfacePlotArgs { get; set; }
        public GeoBounds? ExportedRegion { get; set; }

        public ExportSurfacePlotArgs(string? filePath, GeoImageFormats fileFormat = GeoImageFormats.none) : base(filePath, fileFormat)
        {
        }
        public int UtmZone { get; set; }

        public static ExportSurfacePlotArgs? FromXml(string? xml)
        {
            // Null, empty or whitespace input yields a default instance instead of an error.
            if (string.IsNullOrWhiteSpace(xml))
            {
                return new ExportSurfacePlotArgs();
            }
            var ss = new XmlSerializer(typeof(ExportSurfacePlotArgs));
            using var rdr = new StringReader(xml);
            // Malformed XML or a different root element makes Deserialize throw
            // InvalidOperationException.
            return (ExportSurfacePlotArgs)ss.Deserialize(rdr);
        }
    }
}
