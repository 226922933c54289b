using System;

namespace ELREVEX.Infrastructure.Logging
{
    /// <summary>
    /// Daily log file of one device proxy; the Logger rolls it over to a new file each UTC day.
    /// </summary>
    public class DailyDeviceLogFileWriter : LogFileWriter, IDeviceLogFileWriter
    {
        public DailyDeviceLogFileWriter(string filePath, IDeviceDescriptor deviceDescriptor)
            : this(filePath, deviceDescriptor.ProxyId, deviceDescriptor.DeviceType)
        {
        }

        public DailyDeviceLogFileWriter(string filePath, Guid proxyId, DeviceType deviceType) : base(filePath)
        {
            ProxyId = proxyId;
            DeviceType = deviceType;
        }

        public Guid ProxyId { get; set; }

        public DeviceType DeviceType { get; set; }
    }
}
