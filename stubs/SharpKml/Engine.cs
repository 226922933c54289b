// Stands in for SharpKml.Engine of the SharpKml package: KmlFile, which writes a KML document.
using System.Text;
using System.Xml;
using SharpKml.Dom;

namespace SharpKml.Engine
{
    public sealed class KmlFile
    {
        private KmlFile(Element root)
        {
            Root = root;
        }

        public Element Root { get; }

        /// <summary>
        /// Wraps an element tree; duplicates says whether repeated element ids are allowed
        /// (this stand-in gives no ids, so it changes nothing).
        /// </summary>
        public static KmlFile Create(Element root, bool duplicates)
        {
            if (root == null) throw new ArgumentNullException(nameof(root));
            return new KmlFile(root);
        }

        /// <summary>Writes the document as UTF-8 XML to the stream.</summary>
        public void Save(Stream stream)
        {
            var settings = new XmlWriterSettings
            {
                Encoding = new UTF8Encoding(false),
                Indent = true,
                CloseOutput = false,
            };
            using var writer = XmlWriter.Create(stream, settings);
            writer.WriteStartDocument();
            Root.WriteTo(writer);
            writer.WriteEndDocument();
        }
    }
}
