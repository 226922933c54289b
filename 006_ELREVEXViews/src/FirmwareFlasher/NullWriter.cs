/*
 * Takes a stream and bytes but ignores them: the constructor and every method are empty.
 */
namespace ELREVEX.Views.FirmwareFlasher {
    using System.IO;

    internal class NullWriter {
        public NullWriter(FileStream fs) {
        }

        public void Flush() {
        }

        public void Close() {
        }

        public void Write(byte checksumByte) {
        }
    }
}
