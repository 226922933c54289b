/*
 * Payload pairing a MagReadingVO with an integer reading index. Both public fields are set by the
 * constructor and remain writable.
 */
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Infrastructure.Events
{
    public class MagDataEventArgs
    {
        public MagReadingVO MagReading;
        public int ReadingIndex;
        public MagDataEventArgs(MagReadingVO magReading, int readingIdx)
        {
            MagReading = magReading;
            ReadingIndex = readingIdx;
        }
    }
}
