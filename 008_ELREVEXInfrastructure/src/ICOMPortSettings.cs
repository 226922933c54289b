using System.IO.Ports;

namespace ELREVEX.Infrastructure
{
    /// <summary>
    /// COM Port settings.
    /// </summary>
    public interface ICOMPortSettings : IPortSettings
    {
        /// <summary>
        /// Desired baud rate.
        /// </summary>
        int BaudRate { get; set; }

        /// <summary>
        /// Desired char width.
        /// </summary>
        int ByteSize { get; set; }

        /// <summary>
        /// Desired parity.
        /// </summary>
        Parity Parity { get; set; }

        /// <summary>
        /// Rarely needed setting for bits at end of byte.
        /// </summary>
        StopBits StopBits { get; set; }
    }
}
