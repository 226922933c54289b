namespace ELREVEX.Infrastructure.Device
{
    /// <summary>
    /// Sampling states supported by proxy.
    /// </summary>
    public enum SamplingState
    {
        /// <summary>
        /// Proxy sampling lifecycle, with a transition state between Off and On.
        /// </summary>
        Off,
        Starting,
        On,
        Stopping,
        /// <summary>
        /// The state cannot be determined, for example when the device gives no reply.
        /// </summary>
        Unknown
    }
}
