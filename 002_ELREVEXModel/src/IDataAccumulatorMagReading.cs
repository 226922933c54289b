/*
 * Contract for a named, indexed store of magnetometer readings tied to a timeline. Readings can be
 * appended singly or in bulk, cleared, or deleted from an index to the end. They can be hidden by
 * time range or by set and unhidden by set, by date range, the last hidden batch or all at once.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;
using System.Collections.Generic;

namespace ELREVEX.Model
{

    public interface IDataAccumulatorMagReading
    {
        string Name { get; set; }
        List<MagReadingVO> Readings { get; set; }
        MagReadingVO LastReading { get; }
        MagReadingVO this[int index] { get; set; }
        ITimeline Timeline { get; set; }
        public MagReadingVO FirstReading { get; }
        int Count { get; }

        List<MagReadingVO> Append(MagReadingVO magReading);
        void Clear();
        int IndexAt(System.DateTime theTime);
        void DeleteToEnd(int indexToDelete);
        void HideRange(System.DateTime start, System.DateTime end);

        void Add(IEnumerable<MagReadingVO> newReadings);
        void HideReadings(IEnumerable<MagReadingVO> hiddenReadings);
        void UnhideReadings(IEnumerable<MagReadingVO> hiddenReadings);
        void UnhideLastHiddenReadings();
        void UnhideReadings(DateRange dateRange);
        void UnhideAll();
    }
}
