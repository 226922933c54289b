/*
 * One payload shared by five Prism serial port events: a proxy Guid, the device type, the event
 * time and the string data.
 */
using System;
using Prism.Events;

namespace ELREVEX.Infrastructure.Events
{
    public class SerialPortDataEventArgs
    {
        public Guid ProxyId;
        public DeviceType DeviceType;
        /// <summary>
        /// Stamped by the publisher; nothing in this class sets it.
        /// </summary>
        public DateTime EventTime;
        public string StringData;
    }

    /// <summary>
    /// All five events share SerialPortDataEventArgs, so a single handler signature can serve any
    /// of them.
    /// </summary>
    public class SerialPortLogFileChangedEvent : PubSubEvent<SerialPortDataEventArgs> { }

    public class SerialPortLogMsgSentEvent : PubSubEvent<SerialPortDataEventArgs> { }

    public class SerialPortMsgEvent : PubSubEvent<SerialPortDataEventArgs> { }

    public class SerialPortReceivedDataEvent : PubSubEvent<SerialPortDataEventArgs> { }

    public class SerialPortSentDataEvent : PubSubEvent<SerialPortDataEventArgs> { }
}
