// Stands in for GeoJSON.Text.Feature of the GeoJSON.Text package: Feature and FeatureCollection,
// serialised by System.Text.Json as RFC 7946 objects.
using System.Text.Json.Serialization;
using GeoJSON.Text.Geometry;

namespace GeoJSON.Text.Feature
{
    public class Feature
    {
        public Feature(IGeometryObject geometry, IDictionary<string, object> properties = null, string id = null)
        {
            Geometry = geometry;
            Properties = properties ?? new Dictionary<string, object>();
            Id = id;
        }

        [JsonPropertyName("type"), JsonPropertyOrder(0)]
        public string Type => "Feature";

        [JsonPropertyName("id"), JsonPropertyOrder(1), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string Id { get; }

        [JsonPropertyName("geometry"), JsonPropertyOrder(2)]
        public IGeometryObject Geometry { get; }

        [JsonPropertyName("properties"), JsonPropertyOrder(3)]
        public IDictionary<string, object> Properties { get; }
    }

    public class FeatureCollection
    {
        public FeatureCollection() : this(new List<Feature>()) { }

        public FeatureCollection(List<Feature> features)
        {
            Features = features ?? throw new ArgumentNullException(nameof(features));
        }

        [JsonPropertyName("type"), JsonPropertyOrder(0)]
        public string Type => "FeatureCollection";

        [JsonPropertyName("features"), JsonPropertyOrder(1)]
        public List<Feature> Features { get; }
    }
}
