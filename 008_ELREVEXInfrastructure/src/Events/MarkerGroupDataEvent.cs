/*
 * Prism event and payload pairing a MarkerGroupVO with the MarkerGroupDataAction applied to it.
 * Both values are set by the constructor and stay settable.
 */
using ELREVEX.Infrastructure.VO;
using Prism.Events;
using System;

namespace ELREVEX.Infrastructure.Events
{
    public class MarkerGroupDataEvent : PubSubEvent<MarkerGroupDataEventArgs>
    {

    }

    public class MarkerGroupDataEventArgs
    {
        public MarkerGroupDataEventArgs(MarkerGroupVO markerGroup, MarkerGroupDataAction action)
        {
            MarkerGroup = markerGroup;
            Action = action;
        }

        public MarkerGroupVO MarkerGroup { get; set; }
        public MarkerGroupDataAction Action { get; set; }
    }
}
