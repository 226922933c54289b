// Stands in for GeoJSON.Text.Geometry of the GeoJSON.Text package: Position, Point and
// LineString, serialised by System.Text.Json as RFC 7946 geometry objects.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GeoJSON.Text.Geometry
{
    /// <summary>A position; GeoJSON writes it as [longitude, latitude(, altitude)].</summary>
    [JsonConverter(typeof(PositionConverter))]
    public interface IPosition
    {
        double Latitude { get; }
        double Longitude { get; }
        double? Altitude { get; }
    }

    public class Position : IPosition
    {
        public Position(double latitude, double longitude, double? altitude = null)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
        public double? Altitude { get; }
    }

    /// <summary>Writes a position as a JSON array, longitude first.</summary>
    public class PositionConverter : JsonConverter<IPosition>
    {
        public override bool CanConvert(Type typeToConvert) => typeof(IPosition).IsAssignableFrom(typeToConvert);

        public override IPosition Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var values = JsonSerializer.Deserialize<double[]>(ref reader, options);
            if (values == null || values.Length < 2)
                throw new JsonException("A position needs at least two numbers.");
            return new Position(values[1], values[0], values.Length > 2 ? values[2] : null);
        }

        public override void Write(Utf8JsonWriter writer, IPosition value, JsonSerializerOptions options)
        {
            writer.WriteStartArray();
            writer.WriteNumberValue(value.Longitude);
            writer.WriteNumberValue(value.Latitude);
            if (value.Altitude.HasValue)
                writer.WriteNumberValue(value.Altitude.Value);
            writer.WriteEndArray();
        }
    }

    /// <summary>A geometry object; serialised with its concrete members.</summary>
    [JsonDerivedType(typeof(Point))]
    [JsonDerivedType(typeof(LineString))]
    public interface IGeometryObject
    {
        /// <summary>
        /// Only Point and LineString are registered, with no type discriminator, so
        /// System.Text.Json can write them but cannot read an IGeometryObject back. GeoJSON.Text,
        /// unlike this stub, reads a geometry by its "type" member.
        /// </summary>
        string Type { get; }
    }

    public class Point : IGeometryObject
    {
        public Point(IPosition coordinates)
        {
            Coordinates = coordinates ?? throw new ArgumentNullException(nameof(coordinates));
        }

        [JsonPropertyName("type"), JsonPropertyOrder(0)]
        public string Type => "Point";

        [JsonPropertyName("coordinates"), JsonPropertyOrder(1)]
        public IPosition Coordinates { get; }
    }

    public class LineString : IGeometryObject
    {
        public LineString(IEnumerable<IPosition> coordinates)
        {
            Coordinates = coordinates?.ToList() ?? throw new ArgumentNullException(nameof(coordinates));
            if (Coordinates.Count < 2)
                throw new ArgumentOutOfRangeException(nameof(coordinates), "A LineString needs two or more positions.");
        }

        [JsonPropertyName("type"), JsonPropertyOrder(0)]
        public string Type => "LineString";

        [JsonPropertyName("coordinates"), JsonPropertyOrder(1)]
        public List<IPosition> Coordinates { get; }
    }
}
