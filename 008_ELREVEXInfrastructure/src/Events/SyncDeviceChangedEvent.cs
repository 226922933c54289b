/*
 * A Prism event and payload naming the newly chosen SyncDevices value.
 */
using Prism.Events;

namespace ELREVEX.Infrastructure.Events
{
    public class SyncDeviceChangedEventArgs
    {
        public SyncDeviceChangedEventArgs(SyncDevices syncDevice)
        {
            // The chosen device is stored as given, with no validation.
            SyncDevice = syncDevice;
        }

        public SyncDevices SyncDevice { get; set; }
    }

    public class SyncDeviceChangedEvent : PubSubEvent<SyncDeviceChangedEventArgs> { }
}
