/*
 * Orders GPS readings by ReadingTime, earliest first, for sorting; readings with equal times
 * compare as equal and keep no defined order.
 */
using ELREVEX.Infrastructure.VO;
using System.Collections.Generic;

namespace ELREVEX.Model
{
    public class GPSReadingTimeComparer : IComparer<GPSReadingVO>
    {
        public int Compare(GPSReadingVO first, GPSReadingVO second)
        {
            if (first.ReadingTime > second.ReadingTime)
                return 1;
            else if (first.ReadingTime < second.ReadingTime)
                return -1;
            else
                return 0;
        }
    }
}
