/*
 * A Prism event for errors with a plain EventArgs payload.
 */
using System;
using Prism.Events;

namespace ELREVEX.Infrastructure.Events.Errors
{
    public class ErrorEvent : PubSubEvent<EventArgs> { }
}
