using System;

namespace ELREVEX.Infrastructure.Logging
{
    /// <summary>
    /// Daily log file of the raw data a device proxy receives, kept beside its normal log.
    /// </summary>
    public class RawDailyDeviceLogFileWriter : DailyDeviceLogFileWriter
    {
        public RawDailyDeviceLogFileWriter(string filePath, IDeviceDescriptor deviceDescriptor) : base(filePath, deviceDescriptor)
        {
        }

        public RawDailyDeviceLogFileWriter(string filePath, Guid proxyId, DeviceType deviceType) : base(filePath, proxyId, deviceType)
        {
        }
    }
}
