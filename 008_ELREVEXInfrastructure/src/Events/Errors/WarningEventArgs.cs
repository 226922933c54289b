/*
 * The common payload for warning events: a UTC timestamp, the message, its MessageTypes styling,
 * an occurrence count and a counted-only flag.
 */
using System;

namespace ELREVEX.Infrastructure.Events.Errors
{
    public class WarningEventArgs
    {
        public WarningEventArgs(string msg, MessageTypes type, bool isOnlyCounted = false)
        {
            Time = DateTime.UtcNow;
            Message = msg;
            MessageType = type;
            // Starts at 1, so a freshly created warning stands for a single occurrence.
            Count = 1;
            IsOnlyCounted = isOnlyCounted;
        }

        public DateTime Time { get; set; }

        public string Message { get; set; }

        public MessageTypes MessageType { get; set; }

        public int Count { get; set; }

        public bool IsOnlyCounted { get; set; }
    }
}
