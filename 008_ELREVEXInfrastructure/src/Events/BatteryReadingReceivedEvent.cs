using ELREVEX.Infrastructure.VO;
using Prism.Events;

namespace ELREVEX.Infrastructure.Events
{
    /// <summary>
    /// pub/sub event dispatched when battery readings are received
    /// </summary>
    public class BatteryReadingReceivedEvent : PubSubEvent<BatteryReadingReceivedEventArgs> { }


    /// <summary>
    /// Carries one battery reading per publish.
    /// </summary>
    public class BatteryReadingReceivedEventArgs {

        public BatteryReadingReceivedEventArgs(BatteryReadingVO reading)
        {
            Reading = reading;
        }

        public BatteryReadingVO Reading { get; set; }
    }
}
