namespace ELREVEX.Infrastructure
{
    /// <summary>
    /// Settings for a USB device.
    /// </summary>
    public interface IUSBPortSettings : IPortSettings
    {
        /// <summary>
        /// Gets or sets the device number, less than 0 indicates auto-detect.
        /// </summary>
        string DeviceNum { get; set; }

        /// <summary>
        /// Gets or sets the baud rate.
        /// </summary>
        int BaudRate { get; set; }
    }
}
