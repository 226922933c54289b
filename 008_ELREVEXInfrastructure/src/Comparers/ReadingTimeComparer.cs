/*
 * Orders readings by ReadingTime alone, earliest first, so readings with equal times compare as
 * equal.
 */
using ELREVEX.Infrastructure.VO;
using System.Collections.Generic;

namespace ELREVEX.Infrastructure.Comparers
{
    public class ReadingTimeComparer : IComparer<ReadingVO>
    {
        /// <summary>
        /// Returns 1, -1 or 0 from explicit comparisons instead of subtracting times.
        /// </summary>
        public int Compare(ReadingVO first, ReadingVO second)
        {
            if (first.ReadingTime > second.ReadingTime)
            {
                return 1;
            }
            else if (first.ReadingTime < second.ReadingTime)
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }
    }
}
