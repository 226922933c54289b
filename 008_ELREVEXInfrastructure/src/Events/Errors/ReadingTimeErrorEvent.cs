/*
 * A Prism event and payload describing a reading whose timestamp is off. The payload carries the
 * device type, error flag, error span and a message built from them when none is given.
 */
using ELREVEX.Infrastructure.ExtensionMethods;
using Prism.Events;
using System;

namespace ELREVEX.Infrastructure.Events.Errors
{
    public class ReadingTimeErrorEvent : PubSubEvent<ReadingTimeErrorEventArgs> { }

    public class ReadingTimeErrorEventArgs
    {
        private string message;
        public DeviceType DeviceType { get; }

        public TimeErrorFlag ErrorType { get; }

        public TimeSpan ErrorSpan { get; }

        public int Count { get; set; }

        public ReadingTimeErrorEventArgs(DateTime readingTime, DeviceType deviceType, TimeErrorFlag errorType, TimeSpan errorSpan,
                                         string errorMsg = null)
        {
            DeviceType = deviceType;
            ErrorType = errorType;
            ErrorSpan = errorSpan;
            // Time is when the args were created, in UTC; ReadingTime is the reading's own
            // timestamp.
            Time = DateTime.UtcNow;
            ReadingTime = readingTime;
            message = errorMsg;
        }

        public DateTime Time { get; set; }

        public DateTime ReadingTime { get; set; }

        public string Message
        {
            get
            {
                // Without an explicit message, the text is built from the enum names: the device
                // type in upper case, the error flag in lower case, then the span formatted by
                // ToTidyString.
                return message
                       ?? $@"{DeviceType.ToString().ToUpper()} reading time is too far {ErrorType.ToString().ToLower()} by {ErrorSpan.ToTidyString()}";
            }
        }
    }
}
