/*
 * Lets System.Text.Json round-trip IDeviceDescriptor properties. Reading always builds the
 * concrete DeviceDescriptor, since an interface cannot be instantiated, and writing uses the
 * value's runtime type so derived members are kept.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Device;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ELREVEX.SerialCom.Settings
{
    internal class DeviceDescriptorJsonConverter : JsonConverter<IDeviceDescriptor>
    {
        public override IDeviceDescriptor Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            return JsonSerializer.Deserialize<DeviceDescriptor>(ref reader, options);
        }

        public override void Write(Utf8JsonWriter writer, IDeviceDescriptor value, JsonSerializerOptions options)
        {
            // A null descriptor is written as JSON null.
            if (value == null)
                JsonSerializer.Serialize<IDeviceDescriptor>(writer, null, options);
            else
                JsonSerializer.Serialize(writer, value, value.GetType(), options);
        }
    }
}
