namespace ELREVEX.Infrastructure.Commands
{
    /// <summary>
    /// Public fields are used, so the values are set through the constructor or directly.
    /// </summary>
    public class SyncMagArgs
    {
        public bool IsAutoSynchronizing;
        public SyncDevices SyncDevice;
        /// <summary>
        /// Synchronizes between the BOB clock and the MagArm, or the Transceiver clock and the BOB clock
        /// </summary>
        /// <param name="syncDevice">Which device to synchronize</param>
        public SyncMagArgs(SyncDevices syncDevice, bool isAutoSynchronizing = false)
        {
            // Auto synchronizing defaults to false, so a sync is treated as user-requested unless
            // the caller says otherwise.
            SyncDevice = syncDevice;
            IsAutoSynchronizing = isAutoSynchronizing;
        }
    }
}
