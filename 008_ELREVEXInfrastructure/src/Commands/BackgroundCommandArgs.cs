/*
 * Base argument object for background work that carries a progress sink and a cancellation source,
 * both kept out of XML serialization.
 */
using ELREVEX.Infrastructure.Events;
using System;
using System.Threading;
using System.Xml.Serialization;

namespace ELREVEX.Infrastructure.Commands
{
    public class BackgroundCommandArgs
    {
        [XmlIgnore]
        public IProgress<ProgressEventArgs> Progress { get; set; }

        [XmlIgnore]
        public CancellationTokenSource Canceller { get; set; }
    }
}
