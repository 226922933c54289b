/*
 * Prism event and payload pairing a MarkerVO with the MarkerDataAction applied to it. Both values
 * are set by the constructor.
 */
using ELREVEX.Infrastructure.VO;
using Prism.Events;
using System;

namespace ELREVEX.Infrastructure.Events
{
    public class MarkerDataEvent : PubSubEvent<MarkerDataEventArgs>
    {

    }

    public class MarkerDataEventArgs
    {
        public MarkerDataEventArgs(MarkerVO marker, MarkerDataAction action)
        {
            Marker = marker;
            Action = action;
        }
        public MarkerVO Marker { get; set; }
        public MarkerDataAction Action { get; set; }
    }

}
