/*
 * A Prism event whose bool payload is published when the shell is activated.
 */
using Prism.Events;

namespace ELREVEX.Infrastructure.Events
{
    public class ShellActivatedEvent : PubSubEvent<bool> { }
}
