namespace ELREVEX.Infrastructure
{
    /// <summary>
    /// Status of device connection. When device has been "Started", and then "Connected". 
    /// These change as the physically device is opened and responds, or is either closed by the user or has been detected as being unresponsive.
    /// </summary>
    public enum DeviceConnectionStatus
    {
        // HasBeenStarted == false

        /// <summary>
        /// Disconnected - is NOT Connected and NOT HasBeenStarted.
        /// </summary>
        Disconnected,

        /// <summary>
        /// Disconnecting from device and thinking about it. Might be trying to clear device out.
        /// </summary>
        Disconnecting,

        // HasBeenStarted == true
        /// <summary>
        /// Connected == false, the device doesn't appear to be connected.
        /// </summary>
        NoResponse,

        /// <summary>
        /// Connection has been made, and device us responding.
        /// </summary>
        Connected = 4,
    }
}
