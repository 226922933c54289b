namespace ELREVEX.Infrastructure
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Text.Json;
    using System.Text.Json.Serialization;

    /// <summary>
    /// Common settings for every port kind: COM, USB and network devices.
    /// </summary>
    public interface IPortSettings
    {
        /// <summary>
        /// Gets or sets details about a port.
        /// </summary>
        IDeviceDescriptor DeviceDescriptor { get; set; }

        /// <summary>
        ///   <para>Used when constructing an array of devices.</para>
        ///   <para>This will be used as a key in case there are multiple connections of a single type of device.</para>
        ///   <para>Like the multiple SeaSPYs.</para>
        /// </summary>
        /// <value>The connection index.</value>
        int ConnectionIndex { get; set; }

        /// <summary>
        /// Gets or sets the name of the port.
        /// </summary>
        /// <value>The name of the port.</value>
        string PortName { get; set; }

        /// <summary>
        /// Gets or sets the poll interval.
        /// </summary>
        /// <value>The poll interval.</value>
        TimeSpan PollInterval { get; set; }

        /// <summary>
        /// The connection index chooses between several stored settings for the same device, for
        /// example when an array has more than one.
        /// </summary>
        void LoadFromConfig(IDeviceDescriptor deviceDescriptor, int connectionIndex);

        /// <summary>
        /// Writes back to the place LoadFromConfig read from, so load before saving.
        /// </summary>
        void SaveToConfig();
    }
}
