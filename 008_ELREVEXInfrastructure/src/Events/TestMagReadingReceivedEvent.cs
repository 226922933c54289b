using ELREVEX.Infrastructure.VO;
using Prism.Events;

namespace ELREVEX.Infrastructure.Events
{
    /// <summary>
    /// pub/sub event dispatched when test readings are loaded for calibration.
    /// </summary>
    public class TestMagReadingReceivedEvent : PubSubEvent<MagDataEventArgs> { }
}
