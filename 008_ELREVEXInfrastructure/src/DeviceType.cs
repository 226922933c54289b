namespace ELREVEX.Infrastructure
{
    /// <summary>
    /// Device types supported by BOB.
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// No device, or an unlisted device.
        /// </summary>
        None,

        /// <summary>
        /// GPS
        /// </summary>
        Gps,

        /// <summary>
        /// Transceiver of some type
        /// </summary>
        Repeater,

        /// <summary>
        /// Mag Array
        /// </summary>
        Mag
    }
}
