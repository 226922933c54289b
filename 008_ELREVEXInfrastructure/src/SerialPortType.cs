namespace ELREVEX.Infrastructure
{
    /// <summary>
    /// Supported communication port types.
    /// </summary>
    public enum SerialPortType
    {
        /// <summary>
        /// No port type.
        /// </summary>
        None,

        /// <summary>
        /// System COM Port.
        /// </summary>
        COM,

        /// <summary>
        /// USB port
        /// </summary>
        USB,

        /// <summary>
        /// Mock Mag - file data.
        /// </summary>
        MockMagPort,

        /// <summary>
        /// Mock GPS - file data.
        /// </summary>
        MockGPSPort,

        /// <summary>
        /// Mock VectorMag - file data.
        /// </summary>
        MockVectorMagPort,

        /// <summary>
        /// WiFi device.
        /// </summary>
        WiFi,

        /// <summary>
        /// Internal
        /// </summary>
        Internal,
    }
}
