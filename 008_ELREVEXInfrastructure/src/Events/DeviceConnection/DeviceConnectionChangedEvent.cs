/*
 * A Prism event announcing a device's connection change, carrying its descriptor, a connected flag
 * and the old and new status.
 */
using Prism.Events;

namespace ELREVEX.Infrastructure.Events.DeviceConnection
{
    public class DeviceConnectionChangedEvent : PubSubEvent<DeviceConnectionChangedEventArgs> {}

    public class DeviceConnectionChangedEventArgs
    {
        public IDeviceDescriptor DeviceDescriptor { get; set; }

        public bool IsConnected { get; set; }

        /// <summary>
        /// The old and new status together let subscribers react to a specific transition rather
        /// than just the current state.
        /// </summary>
        public DeviceConnectionStatus NewConnectionStatus { get; set; }

        public DeviceConnectionStatus OldConnectionStatus { get; set; }
    }
}
