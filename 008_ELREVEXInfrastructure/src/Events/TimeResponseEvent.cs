/*
 * A Prism event and payload reporting a node's time response.
 */
using System;
using Prism.Events;


namespace ELREVEX.Infrastructure.Events
{
    public class TimeResponseEventArgs
    {
        public String NodeId { get; set; }
        /// <summary>
        /// Pairs the time reported by the device with the local time the response was received.
        /// </summary>
        public DateTime DeviceTime { get; set; }
        public DateTime TimeReceived { get; set; }
    }
    
    public class TimeResponseEvent : PubSubEvent<TimeResponseEventArgs>
    {
        
    }
}
