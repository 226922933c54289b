/*
 * Identifies a device by type, optional slot and proxy id, and derives display, registration and
 * log-file names from those values.
 */
using ELREVEX.Infrastructure.Mag;
using System;

namespace ELREVEX.Infrastructure.Device
{
    /// <summary>
    /// A class to identify devices in proxy commands
    /// </summary>
    public class DeviceDescriptor : IDeviceDescriptor
    {
        /// <summary>
        /// With a slot set, the name is the device type, a space and the slot name; with
        /// SlotId.None, it is the device type alone.
        /// </summary>
        public string Name => SlotId != Mag.SlotId.None ? $"{DeviceType} {SlotName}" : DeviceType.ToString();
        public string SlotName => SlotId != Mag.SlotId.None ? Mag.SlotId.ToString(SlotId) ?? string.Empty : string.Empty;

        /// <summary>
        /// The backing field is nullable, but a stored null reads back as SlotId.None.
        /// </summary>
        int? _slotId = Mag.SlotId.None;
        public int SlotId { get { return _slotId ?? Mag.SlotId.None; } set { _slotId = value; } }
        public DeviceType DeviceType { get; set; }
        public string PortName { get; set; } = string.Empty;
        public Guid ProxyId { get; set; } = Guid.Empty;

        public string GetRegistrationName()
        {
            // Combines the device type and the proxy id with a hyphen, so two descriptors with the
            // same type get distinct names only if their proxy ids differ.
            return $"{DeviceType}-{ProxyId}";
        }

        public string GetLogFileName()
        {
            // The log file name is the display name, so it carries the slot name whenever a slot
            // is set.
            return $"{Name}";
        }

        public DeviceDescriptor()
        {
        }
        public DeviceDescriptor(DeviceType deviceType)
        {
            DeviceType = deviceType;
        }

        /// <summary>
        /// Returns a new descriptor of DeviceType.None each time, with slot None and an empty port
        /// name.
        /// </summary>
        public static IDeviceDescriptor GetNullDescriptor()
        {
            return new DeviceDescriptor(DeviceType.None);
        }
        public override string ToString()
        {
            return Name;
        }
    }
}
