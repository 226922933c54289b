namespace ELREVEX.Infrastructure
{
    using System;
    using System.Text.Json.Serialization;

    /// <summary>
    /// Base Device descriptor.
    /// </summary>
    public interface IDeviceDescriptor
    {
        /// <summary>
        /// Friendly name. E.g. GpsARoadTest
        /// </summary>
        [JsonIgnore]
        string Name { get; }

        /// <summary>
        /// Major type of device. For communication port builder mainly.
        /// </summary>
        DeviceType DeviceType { get; set; }

        /// <summary>
        /// Unique Id.
        /// </summary>
        Guid ProxyId { get; set; }

        /// <summary>
        /// Name associated with the slot where the device would be plugged in.
        /// </summary>
        string SlotName { get; }

        /// <summary>
        /// Slot where the device would be plugged in.
        /// </summary>
        int SlotId { get; set; }

        /// <summary>
        /// Port name from the port enumeration.
        /// </summary>
        string PortName { get; set; }

        /// <summary>
        /// Redeclared so that implementers must supply their own text.
        /// </summary>
        string ToString();

        /// <summary>
        /// Get name to register for lifetime management.
        /// Note: if you change this, you must also update DeviceDescriptorExtensions.GetLifetimeName()
        /// </summary>
        /// <returns></returns>
        string GetRegistrationName();

        /// <summary>
        /// Name of the per-device log file.
        /// </summary>
        string GetLogFileName();
    }
}
