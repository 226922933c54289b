/*
 * EventArgs subclass carrying one message string, set through the constructor and settable
 * afterwards.
 */
using System;

namespace ELREVEX.Infrastructure.Events
{
    public class InformationEventArgs : EventArgs
    {
        public InformationEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
    }
}
