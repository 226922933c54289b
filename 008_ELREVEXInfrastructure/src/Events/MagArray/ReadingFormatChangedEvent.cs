/*
 * A Prism event and payload giving a node id and its new MagArrayReadingFormat.
 */
using Prism.Events;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Infrastructure.Events.MagArray
{
    public class ReadingFormatChangedEvent : PubSubEvent<ReadingFormatChangedArgs> { }
    
    public class ReadingFormatChangedArgs
    {
        public string NodeId { get; set; }
        public MagArrayReadingFormat Format { get; set; }
    }
}
