/*
 * A Prism event whose payload is a raw string line received from the simulator source.
 */
using Prism.Events;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Infrastructure.Events
{
    public class SimulatorSourceLineReceived : PubSubEvent<string> { }
}
