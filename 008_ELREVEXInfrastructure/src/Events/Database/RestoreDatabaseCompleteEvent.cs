/*
 * A Prism event and payload reporting a finished database restore: the database name, the SMO
 * server message and whether it was cancelled.
 */
using Microsoft.SqlServer.Management.Common;
using Prism.Events;
using System;


namespace ELREVEX.Infrastructure.Events.Database
{
    public class RestoreDatabaseCompleteEventArgs : EventArgs
    {
        public RestoreDatabaseCompleteEventArgs()
        {
            // Explicitly false, which is also the bool default.
            Cancelled = false;
        }

        public String DatabaseName { get; set; }

        public ServerMessageEventArgs ServerMessage { get; set; }

        public Boolean Cancelled { get; set; }
    }

    public class RestoreDatabaseCompleteEvent : PubSubEvent<RestoreDatabaseCompleteEventArgs> { }
}
