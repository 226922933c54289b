using System;
using System.Net;

namespace ELREVEX.Infrastructure
{
    /// <summary>
    /// Settings for the Subsea.FreeWheel device.
    /// </summary>
    public interface IFreeWheelSettings : IPortSettings
    {
        /// <summary>
        /// Gets or sets the UDP port number.
        /// </summary>
        int UDPPortNumber { get; set; }

        /// <summary>
        /// Gets or sets the TCP port number.
        /// </summary>
        int TCPPortNumber { get; set; }

        /// <summary>
        /// Gets or sets the send interval.
        /// </summary>
        TimeSpan SendInterval { get; set; }

        /// <summary>
        /// Gets or sets the IP address.
        /// </summary>
        IPAddress IpAddress { get; set; }
    }
}
