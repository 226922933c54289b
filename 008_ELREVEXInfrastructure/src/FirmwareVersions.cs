using System;

namespace ELREVEX.Infrastructure {
    public class FirmwareVersions {
        /// <summary>
        /// A version of 0.0 marks a device with no magnetometer firmware, and it sorts below every
        /// real version range here.
        /// </summary>
        public static readonly Version NoMag = new("0.0");

        public static readonly Version NoTxcvr = new("0.0");

        /// <summary>
        /// The transceiver with the inherited serial code.
        /// </summary>
        public static readonly Version MinTxcvrOriginal = new("0.1.0");

        /// <summary>
        /// This is the highest version number that the original serial code shipped with.
        /// </summary>
        public static readonly Version MaxTxcvrOriginal = new("0.2.20");

        /// <summary>
        /// The first release of the new serial code.
        /// </summary>
        public static readonly Version MinTxcvrSyn1 = new("0.2.21");

        /// <summary>
        /// This is a catch all for probe packet senders.
        /// </summary>
        public static readonly Version MaxTxcvrSyn1 = new("1.999.999");

        /// <summary>
        /// This is the second generation of firmware that moves to the Synapse DLL.
        /// </summary>
        public static readonly Version MinTxcvrSyn2 = new("3.5.0");

        /// <summary>
        /// This is a catch all for production probe packet senders.
        /// </summary>
        public static readonly Version MaxTxcvrSyn2 = new("999.999.999");

        /// <summary>
        /// The SSI minimum is the same number as MaxTxcvrSyn1, so a version of exactly 1.999.999
        /// falls in both ranges.
        /// </summary>
        public static readonly Version MinSsiTxcvr = new("1.999.999");
        public static readonly Version MaxSsiTxcvr = new("2.99.99");

        /// <summary>
        /// This sits inside the original serial-code range (0.1.0 to 0.2.20), so GPS support begins
        /// before the Syn1 code.
        /// </summary>
        public static readonly Version MinTxcvrWithGps = new("0.2.15");
    }
}
