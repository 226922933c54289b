/*
 * Prism event and payload for a received GPS reading. The payload carries the publishing object
 * and a DataAction, which defaults to Add.
 */
using ELREVEX.Infrastructure.VO;
using System;

namespace ELREVEX.Infrastructure.Events
{
    /// <summary>
    /// pub/sub event dispatched when GPS data is received
    /// </summary>
    public class GPSDataReceivedEvent : Prism.Events.PubSubEvent<GPSDataEventArgs> { }

    public class GPSDataEventArgs
    {
        public GPSReadingVO GPSReading;
        public object Sender;
        /// <summary>
        /// The constructor never sets this, so it stays default(DateTime) unless the publisher
        /// assigns it afterwards.
        /// </summary>
        public DateTime TimeReadingReceived;
        public DataAction Action { get; set; }

        public GPSDataEventArgs(GPSReadingVO gpsReading, object sender, DataAction action = DataAction.Add)
        {
            this.GPSReading = gpsReading;
            this.Sender = sender;
            Action = action;
        }
    }
}
