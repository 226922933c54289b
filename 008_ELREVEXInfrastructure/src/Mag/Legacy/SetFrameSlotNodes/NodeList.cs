/*
 * Holds legacy nodes as an XML-serializable list and picks out those that are online.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ELREVEX.Infrastructure.Mag.Legacy.SetFrameSlotNodes
{
    /// <summary>
    /// List of legacy nodes.
    /// </summary>
    [Serializable]
    [XmlType("NodeList")]
    public class NodeList : List<Node>
    {
        /// <summary>
        /// This is evaluated again on each enumeration, so it reflects each node's IsOnline at that
        /// moment.
        /// </summary>
        public IEnumerable<Node> OnlineNodes => this.Where(n => n.IsOnline);
    }
}
