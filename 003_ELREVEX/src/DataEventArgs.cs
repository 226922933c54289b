/*
 * Event payload that pairs a piece of received text with the time it was received.
 */
using System;

namespace ELREVEX.SerialCom
{
    public class DataEventArgs : EventArgs
    {
        public string Data;
        public DateTime TimeReceived;
    }
}
