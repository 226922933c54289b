// Stands in for SharpKml.Dom of the SharpKml package: the KML elements the exporters build
// (Kml, Folder, Placemark, Point, LineString, CoordinateCollection, Description), each writing
// its own KML 2.2 XML.
using System.Collections;
using System.Globalization;
using System.Xml;
using SharpKml.Base;

namespace SharpKml.Dom
{
    /// <summary>The base of every KML element.</summary>
    public abstract class Element
    {
        public const string KmlNamespace = "http://www.opengis.net/kml/2.2";

        protected internal abstract void WriteTo(XmlWriter writer);
    }

    /// <summary>The root kml element.</summary>
    public class Kml : Element
    {
        public Feature Feature { get; set; }

        protected internal override void WriteTo(XmlWriter writer)
        {
            writer.WriteStartElement("kml", KmlNamespace);
            Feature?.WriteTo(writer);
            writer.WriteEndElement();
        }
    }

    /// <summary>Free text describing a feature.</summary>
    public class Description
    {
        public string Text { get; set; }
    }

    /// <summary>A named element of the document tree.</summary>
    public abstract class Feature : Element
    {
        public string Name { get; set; }
        public Description Description { get; set; }

        protected void WriteFeatureFields(XmlWriter writer)
        {
            if (Name != null)
                writer.WriteElementString("name", KmlNamespace, Name);
            if (Description?.Text != null)
                writer.WriteElementString("description", KmlNamespace, Description.Text);
        }
    }

    /// <summary>A feature holding other features.</summary>
    public abstract class Container : Feature
    {
        private readonly List<Feature> _features = new List<Feature>();

        public IEnumerable<Feature> Features => _features;

        public void AddFeature(Feature feature)
        {
            if (feature == null) throw new ArgumentNullException(nameof(feature));
            // Here a feature may be added to several containers. SharpKml throws
            // InvalidOperationException when adding an element that already has a parent.
            _features.Add(feature);
        }
    }

    public class Folder : Container
    {
        protected internal override void WriteTo(XmlWriter writer)
        {
            writer.WriteStartElement("Folder", KmlNamespace);
            WriteFeatureFields(writer);
            foreach (var f in Features)
                f.WriteTo(writer);
            writer.WriteEndElement();
        }
    }

    public class Placemark : Feature
    {
        public Geometry Geometry { get; set; }

        protected internal override void WriteTo(XmlWriter writer)
        {
            writer.WriteStartElement("Placemark", KmlNamespace);
            WriteFeatureFields(writer);
            Geometry?.WriteTo(writer);
            writer.WriteEndElement();
        }
    }

    public abstract class Geometry : Element
    {
        /// <summary>KML writes a coordinate as longitude,latitude[,altitude].</summary>
        internal static string Format(Vector v)
        {
            var s = v.Longitude.ToString("R", CultureInfo.InvariantCulture) + "," +
                    v.Latitude.ToString("R", CultureInfo.InvariantCulture);
            if (v.Altitude.HasValue)
                s += "," + v.Altitude.Value.ToString("R", CultureInfo.InvariantCulture);
            return s;
        }
    }

    public class Point : Geometry
    {
        public Vector Coordinate { get; set; }

        protected internal override void WriteTo(XmlWriter writer)
        {
            writer.WriteStartElement("Point", KmlNamespace);
            if (Coordinate != null)
                writer.WriteElementString("coordinates", KmlNamespace, Format(Coordinate));
            writer.WriteEndElement();
        }
    }

    public class LineString : Geometry
    {
        public CoordinateCollection Coordinates { get; set; }

        protected internal override void WriteTo(XmlWriter writer)
        {
            writer.WriteStartElement("LineString", KmlNamespace);
            if (Coordinates != null)
                writer.WriteElementString("coordinates", KmlNamespace,
                    string.Join(" ", Coordinates.Select(Format)));
            writer.WriteEndElement();
        }
    }

    /// <summary>The coordinates of a line, in order.</summary>
    public class CoordinateCollection : ICollection<Vector>
    {
        private readonly List<Vector> _points = new List<Vector>();

        public int Count => _points.Count;
        public bool IsReadOnly => false;
        public void Add(Vector item) => _points.Add(item ?? throw new ArgumentNullException(nameof(item)));
        public void Clear() => _points.Clear();
        public bool Contains(Vector item) => _points.Contains(item);
        public void CopyTo(Vector[] array, int arrayIndex) => _points.CopyTo(array, arrayIndex);
        public bool Remove(Vector item) => _points.Remove(item);
        public IEnumerator<Vector> GetEnumerator() => _points.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
