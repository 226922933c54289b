/*
 * A Prism event carrying VectorMagDataEventArgs for each vector mag reading received.
 */
using Prism.Events;

namespace ELREVEX.Infrastructure.Events
{
    public class VectorMagReadingReceivedEvent : PubSubEvent<VectorMagDataEventArgs> { }
}
