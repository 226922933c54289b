/*
 * Describes a protocol by id, version and whether it is for a transceiver, and Protocols holds the
 * fixed set with lookups. Equality and hashing use only Id and IsForTxcvr, so two protocols that
 * differ only in version are equal. GetById falls back to Original for an unknown id.
 * GetTxcvrProtocolByVersion picks the first transceiver protocol with the same major version and a
 * minor version at least the requested one.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace ELREVEX.Infrastructure.Mag
{
    [DebuggerDisplay("{Id} v{Version} isTxcvr: {IsForTxcvr}")]
    public class Protocol : IProtocol
    {
        public string Id { get; init; }
        public Version Version { get; init; }
        public bool IsForTxcvr { get; init; }

        public Protocol(string id, string version, bool isForTxcvr = false)
        {
            Id = id;
            IsForTxcvr = isForTxcvr;
            // System.Version needs two to four dot-separated numbers; "0.0" parses as major 0,
            // minor 0.
            Version = new Version(version);
        }

        public override string ToString() => $"{Id} v{Version}";

        public bool Equals(Protocol protocol)
        {
            if (protocol is null) return false;

            if (ReferenceEquals(this, protocol)) return true;

            // Version is deliberately not compared here, which matches GetHashCode.
            return protocol.Id == Id && protocol.IsForTxcvr == IsForTxcvr;
        }

        public override bool Equals(object obj) => Equals(obj as Protocol);
        

        public override int GetHashCode()
        {
            return HashCode.Combine(Id, IsForTxcvr);
        }
        
        public static bool operator ==(Protocol p1, Protocol p2)
        {
            if (p1 is null || p2 is null)
                return Equals(p1, null) && Equals(p2, null);

            return p1.Equals(p2);
        }
        
        public static bool operator !=(Protocol p1, Protocol p2) => !(p1 == p2);
        
        /// <summary>
        /// Only the major and minor parts are compared; the instance this is called on plays no
        /// part.
        /// </summary>
        public bool IsCompatible(Protocol p1, Protocol p2) => p1.Version.Major == p2.Version.Major && p1.Version.Minor == p2.Version.Minor;
    }

    public static class Protocols
    {
        /// <summary>
        /// Null is not in All, so GetById("No mag") returns Original.
        /// </summary>
        public static Protocol Null = new Protocol("No mag", "0.0");
        public static Protocol Original = new Protocol("Original", "0.1.0");
        public static Protocol Synapse1 = new Protocol("Synapse 1.4", "1.4.0");
        public static Protocol Synapse2 = new Protocol("Synapse 2.0", "2.0.0");
        public static Protocol TxcvrNull = new Protocol("No Txcvr", "0.0", true);
        public static Protocol TxcvrOriginal = new Protocol("Txcvr Original", "0.1.0", true);
        public static Protocol TxcvrSyn1 = new Protocol("Txcvr Syn 1", "1.4.0", true);
        public static Protocol TxcvrSyn2 = new Protocol("Txcvr Syn 2", "2.0.0", true);

        /// <summary>
        /// The id match is case-sensitive and ordinal.
        /// </summary>
        public static Protocol GetById(string pid) => All.FirstOrDefault(p => p.Id.Equals(pid)) ?? Original;

        /// <summary>
        /// For example, version 1.2 filters to TxcvrSyn1 (1.4); since 4 ≥ 2, it is chosen. Versions
        /// 1.5 or 3.0 find nothing and fall back to TxcvrOriginal.
        /// </summary>
        public static Protocol GetTxcvrProtocolByVersion(Version v) => TxcvrProtocols.Where(p => p.Version.Major == v.Major).FirstOrDefault(p => p.Version.Minor >= v.Minor) ?? TxcvrOriginal;

        /// <summary>
        /// These arrays are declared after the protocol fields, so textual static initialization
        /// fills them with instances that already exist.
        /// </summary>
        public static Protocol[] All = { Original, Synapse1, Synapse2, TxcvrNull, TxcvrOriginal, TxcvrSyn1, TxcvrSyn2 };
        public static Protocol[] MagProtocols = { Original, Synapse1, Synapse2 };
        public static Protocol[] TxcvrProtocols = { TxcvrNull, TxcvrOriginal, TxcvrSyn1, TxcvrSyn2 };
    }
}
