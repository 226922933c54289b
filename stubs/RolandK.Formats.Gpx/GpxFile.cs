// Stands in for the RolandK.Formats.Gpx package: GpxFile, GpxWaypoint and GpxRoute, written as
// GPX 1.1 XML through XmlSerializer.
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace RolandK.Formats.Gpx
{
    [XmlRoot("gpx", Namespace = GpxFile.GpxNamespace)]
    public class GpxFile
    {
        public const string GpxNamespace = "http://www.topografix.com/GPX/1/1";

        [XmlAttribute("version")]
        public string Version { get; set; } = "1.1";

        [XmlAttribute("creator")]
        public string Creator { get; set; }

        [XmlElement("wpt")]
        public List<GpxWaypoint> Waypoints { get; set; } = new List<GpxWaypoint>();

        [XmlElement("rte")]
        public List<GpxRoute> Routes { get; set; } = new List<GpxRoute>();

        /// <summary>Writes the file as UTF-8 GPX 1.1 to the given path, replacing what is there.</summary>
        public static void Save(GpxFile gpxFile, string targetFile)
        {
            using var stream = File.Create(targetFile);
            Save(gpxFile, stream);
        }

        public static void Save(GpxFile gpxFile, Stream stream)
        {
            if (gpxFile == null) throw new ArgumentNullException(nameof(gpxFile));
            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true, CloseOutput = false };
            using var writer = XmlWriter.Create(stream, settings);
            var ns = new XmlSerializerNamespaces();
            ns.Add(string.Empty, GpxNamespace);
            new XmlSerializer(typeof(GpxFile)).Serialize(writer, gpxFile, ns);
        }
    }

    public class GpxWaypoint
    {
        [XmlAttribute("lat")]
        public double Latitude { get; set; }

        [XmlAttribute("lon")]
        public double Longitude { get; set; }

        [XmlElement("name")]
        public string Name { get; set; }

        [XmlElement("cmt")]
        public string Comment { get; set; }
    }

    public class GpxRoute
    {
        [XmlElement("name")]
        public string Name { get; set; }

        [XmlElement("rtept")]
        public List<GpxWaypoint> RoutePoints { get; set; } = new List<GpxWaypoint>();
    }
}
