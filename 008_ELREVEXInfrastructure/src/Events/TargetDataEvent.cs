/*
 * A Prism event and payload pairing a TargetVO with the DataAction applied to it.
 */
using ELREVEX.Infrastructure.VO;
using Prism.Events;

namespace ELREVEX.Infrastructure.Events
{
    public class TargetDataEvent : PubSubEvent<TargetDataEventArgs> { }

    public class TargetDataEventArgs
    {
        public TargetDataEventArgs(TargetVO targetVO, DataAction action)
        {
            Target = targetVO;
            // Both values are set here but remain publicly settable afterwards.
            Action = action;
        }

        public TargetVO Target { get; set; }

        public DataAction Action { get; set; }
    }
}
