/*
 * Prism event and payload pairing a LaybackChangeVO with the DataAction applied to it. Both values
 * are set by the constructor and remain settable.
 */
using ELREVEX.Infrastructure.VO;
using Prism.Events;
using System;

namespace ELREVEX.Infrastructure.Events
{
    public class LaybackChangeDataEvent : PubSubEvent<LaybackChangeDataEventArgs>
    {

    }

    public class LaybackChangeDataEventArgs
    {
        public LaybackChangeDataEventArgs(LaybackChangeVO vo, DataAction action)
        {
            Change = vo;
            Action = action;
        }
        public LaybackChangeVO Change { get; set; }
        public DataAction Action { get; set; }
    }
}
