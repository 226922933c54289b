/*
 * Prism pub/sub events and payloads for database operations: start, per-step progress, completion
 * and cancellation. The completion args derive from the progress args, so a completion carries the
 * same name, message and step fields plus a Cancelled flag.
 */
using System;
using Prism.Events;
using Microsoft.SqlServer.Management.Common;

namespace ELREVEX.Infrastructure.Events.Database
{
    public class DatabaseOperationCancelledEventArgs : EventArgs
    {
        public string UserMessage { get; set; }

        public string DevMessage { get; set; }
    }

    public class DatabaseOperationCancelledEvent : PubSubEvent<DatabaseOperationCancelledEventArgs> { }

    public class DatabaseOperationCompleteArgs : DatabaseOperationEventArgs
    {
        public DatabaseOperationCompleteArgs() { }

        /// <summary>
        /// Message is taken from the SMO ServerMessageEventArgs' ToString text.
        /// </summary>
        public DatabaseOperationCompleteArgs(ServerMessageEventArgs serverMsg)
        {
            Message = serverMsg.ToString();
        }

        public bool Cancelled { get; set; }
    }

    public class DatabaseOperationCompleteEvent : PubSubEvent<DatabaseOperationCompleteArgs> { }

    

    public class DatabaseOperationEventArgs : EventArgs
    {
        public string DatabaseName { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Step counters report a position such as 3 of 10; nothing here checks their range.
        /// </summary>
        public int CurrentStep { get; set; }

        public int TotalStep { get; set; }
    }

    public class DatabaseOperationEvent : PubSubEvent<DatabaseOperationEventArgs> { }

    /// <summary>
    /// Unlike the other payloads in this file, this one does not derive from EventArgs.
    /// </summary>
    public class DatabaseOperationStartEventArgs
    {
        public string DatabaseName { get; set; }

        public string Title { get; set; }
    } 
    
    public class DatabaseOperationStartEvent :PubSubEvent<DatabaseOperationStartEventArgs> { }
}
