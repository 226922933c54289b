namespace ELREVEX.Infrastructure.Logging
{
    using System;

    /// <summary>
    /// Per device proxy log file.
    /// </summary>
    public interface IDeviceLogFileWriter
    {
        /// <summary>
        /// Gets or sets the proxy unique identifier.
        /// </summary>
        /// <value>The proxy unique identifier.</value>
        Guid ProxyId { get; set; }

        /// <summary>
        /// Gets or sets the type of the device.
        /// </summary>
        /// <value>The type of the device.</value>
        DeviceType DeviceType { get; set; }
    }
}
