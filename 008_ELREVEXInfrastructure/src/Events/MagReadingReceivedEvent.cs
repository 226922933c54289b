using ELREVEX.Infrastructure.VO;
using Prism.Events;

namespace ELREVEX.Infrastructure.Events
{
    /// <summary>
    /// pub/sub event dispatched when readings are received from the magnetometer
    /// </summary>
    public class MagReadingReceivedEvent : PubSubEvent<MagDataEventArgs> { }
}
