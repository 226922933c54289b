/*
 * Keeps magnetometer readings in a list sorted by ReadingTime and mirrors the non-hidden ones into
 * an ITimeline. Hiding sets a reading's Deleted timestamp instead of removing it, so later calls
 * can restore it by clearing the stamp. Most mutations then rebuild the timeline from the readings
 * whose Deleted has no value. Time lookups use BinarySearch with ReadingTimeComparer, so they
 * depend on the sort order: Add restores it by sorting, while Insert and Append place readings
 * without sorting and rely on the caller's order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Comparers;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.Logging;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Model
{
    public class DataAccumulatorMagReading : IDataAccumulatorMagReading
    {
        private List<MagReadingVO> readings;

        public DataAccumulatorMagReading(ITimeline timeline)
        {
            Timeline = timeline;
            // The setting falls back to "30" seconds and is parsed with the app-settings culture;
            // it is assigned before the Readings setter below triggers the first timeline build.
            Timeline.GapDefinition = TimeSpan.FromSeconds(double.Parse(Utils.SafeGetAppSetting("GapDefinition.Seconds", "30"), Utils.AppSettingsCulture));

            Readings = new List<MagReadingVO>();
        }

        public string Name { get; set; }

        public List<MagReadingVO> Readings
        {
            get { return readings; }
            // Assigning a new list replaces the reference and immediately rebuilds the timeline,
            // leaving out any reading that is already hidden.
            set
            {
                readings = value;
                Timeline.BuildTimeline(readings.Where(r => r.Deleted.HasValue == false), 
                                       r => r.ReadingTime);
            }
        }

        public void Clear()
        {
            Readings?.Clear();
            Timeline?.Clear();
        }

        public ITimeline Timeline { get; set; }
        public MagReadingVO FirstReading => Readings.FirstOrDefault() ?? MagReadingVO.Null;

        public MagReadingVO LastReading => Readings.LastOrDefault() ?? MagReadingVO.Null;

        public MagReadingVO this[int index]
        {
            get
            {
                // An out-of-range index yields null instead of throwing; the setter has no such
                // guard.
                if (index < 0 || index >= Readings.Count)
                {
                    return null;
                }

                return Readings[index];
            }
            set { Readings[index] = value; }
        }

        public int Count => Readings.Count;

        //returns index of the first reading that equals the input time, or if none equals, returns the index of the
        //reading after that time
        public int IndexAt(DateTime theTime)
        {
            MagReadingVO valueToCompareTo = new MagReadingVO(theTime);
            // On a miss BinarySearch returns the complement of the insertion point. With times 10,
            // 20, 30, searching 25 gives ~2, so the result is 2 (the reading at 30); searching 35
            // gives 3, which is then clamped to 2.
            int index = Readings.BinarySearch(valueToCompareTo, new ReadingTimeComparer());
            if (index < 0)
            {
                index = ~index;
            }

            //keep the index at the last reading if exceeded so we always have a valid value to plot
            if (index >= Readings.Count)
            {
                // On an empty list this yields -1.
                index = Readings.Count - 1;
            }

            return index;
        }

        public void DeleteToEnd(int indexToDelete)
        {
            DeleteRange(indexToDelete, Readings.Count - 1);
        }

        public void HideRange(DateTime start, DateTime end)
        {
            var first = IndexAt(start);
            var second = IndexAt(end);
            // IndexAt gives the reading after end when end falls between two readings; that
            // reading lies outside the range, so the span stops at the one before it.
            if (second >= 0 && Readings[second].ReadingTime > end)
            {
                second--;
            }
            // When no reading falls inside the range, for example 21..25 with readings at 10, 20,
            // 30, first is 2 and second drops to 1, so nothing is hidden.
            if (first <= second)
            {
                DeleteRange(first,second);
            }
        }


        public void DeleteRange(int iStart, int iEnd)
        {
            // Both ends are clamped to valid indexes and swapped if reversed; DeleteRange(5, -3)
            // on four readings becomes 0..3.
            iStart = Math.Min(Math.Max(0, iStart), Readings.Count - 1);
            iEnd = Math.Min(Math.Max(0, iEnd), Readings.Count - 1);
            if (iStart > iEnd)
                Utils.Swap(ref iStart, ref iEnd);

            // One shared stamp marks the whole batch, so UnhideLastHiddenReadings can restore
            // exactly this span by matching the latest Deleted value.
            DateTime deletedStamp = DateTime.UtcNow;
            // Readings in the span that are already hidden are restamped with the new time.
            foreach (MagReadingVO mr in Readings.Skip(iStart).Take(iEnd - iStart + 1))
            {
                mr.Deleted = deletedStamp;
            }

            if (Readings.Count == 0)
            {
                Timeline.Clear();
            }
            else
            {
                Timeline.BuildTimeline(readings.Where(r => r.Deleted.HasValue == false), 
                                       mr => mr.ReadingTime);
            }
        }


        public void Add(IEnumerable<MagReadingVO> newReadings)
        {
            // A null or empty batch is a no-op and skips the rebuild.
            if (newReadings == null || !newReadings.Any())
                return;

            Readings.AddRange(newReadings);
            // Sorting after the append keeps the list ordered for the binary searches in IndexAt
            // and Insert.
            Readings.Sort(new ReadingTimeComparer());
            Timeline.BuildTimeline(readings.Where(r => r.Deleted.HasValue == false), 
                                   r => r.ReadingTime);
        }


        public void UnhideAll()
        {
            foreach (MagReadingVO mr in Readings)
            {
                mr.Deleted = null;
            }
            Timeline.BuildTimeline(readings.Where(r => r.Deleted.HasValue == false), 
                                   r => r.ReadingTime);
        }


        public void UnhideReadings(IEnumerable<MagReadingVO> hiddenReadings)
        {
            foreach (MagReadingVO mr in hiddenReadings)
            {
                mr.Deleted = null;
            }
            Timeline.BuildTimeline(readings.Where(r => r.Deleted.HasValue == false), 
                                   r => r.ReadingTime);
        }

        public void UnhideLastHiddenReadings()
        {
            // Max ignores null stamps. If nothing is hidden, dateDeleted is null, the loop only
            // re-clears readings that are already visible, and the timeline is still rebuilt.
            DateTime? dateDeleted = Readings.Max(r => r.Deleted);
            foreach (MagReadingVO mr in Readings.Where(mr => mr.Deleted == dateDeleted))
            {
                mr.Deleted = null;
            }
            Timeline.BuildTimeline(readings.Where(r => r.Deleted.HasValue == false), 
                                   r => r.ReadingTime);
        }

        /// <summary>
        ///     hide a set of readings
        /// </summary>
        /// <param name="hiddenReadings"></param>
        public void HideReadings(IEnumerable<MagReadingVO> hiddenReadings)
        {
            DateTime deletedStamp = DateTime.UtcNow;
            foreach (MagReadingVO mr in hiddenReadings)
            {
                mr.Deleted = deletedStamp;
            }

            Timeline.BuildTimeline(readings.Where(r => r.Deleted.HasValue == false), 
                                   r => r.ReadingTime);
        }

        /// <summary>
        ///     This is called on undo or redo to unhide the readings in the list which were not previously hidden
        /// </summary>
        /// <param name="dateRange"></param>
        public void UnhideReadings(DateRange dateRange)
        {
            // Only hidden readings whose time lies in the range are restored; hidden readings
            // outside it keep their stamp.
            foreach (MagReadingVO mr in Readings.Where(r => r.Deleted.HasValue && dateRange.Contains(r.ReadingTime)))
            {
                mr.Deleted = null;
            }

            Timeline.BuildTimeline(readings.Where(r => r.Deleted.HasValue == false), 
                                   r => r.ReadingTime);
        }

        /// <summary>
        ///     insert readings into timeline with no attention to whether they are hidden, since that is only for deleted and
        ///     inserted readings are new
        /// </summary>
        /// <param name="newReadings"></param>
        public void Insert(List<MagReadingVO> newReadings)
        {
            if (newReadings == null || !newReadings.Any())
                return;

            if (Readings.Count == 0)
            {
                Readings.AddRange(newReadings);
            }
            else
            {
                // The whole block goes in at the position of its first reading. The list stays
                // sorted only if the new readings are in time order and none is later than the
                // reading already at that position.
                var firstIndex = Readings.BinarySearch(newReadings.First(), new ReadingTimeComparer());
                if (firstIndex < 0)
                {
                    firstIndex = ~firstIndex;
                }

                // An insertion point equal to Count means every new reading is later than all
                // existing ones.
                if (firstIndex >= Readings.Count)
                {
                    Readings.AddRange(newReadings);
                }
                else
                {
                    Readings.InsertRange(firstIndex, newReadings);
                }
            }

            Timeline.BuildTimeline(readings.Where(r => r.Deleted.HasValue == false), 
                                   r => r.ReadingTime);
        }

        public List<MagReadingVO> Append(MagReadingVO magReading)
        {
            try
            {
                // The reading is added without sorting, and the timeline is extended with
                // AppendTime rather than rebuilt, so readings must arrive in time order.
                Readings.Add(magReading);
                Timeline.AppendTime(magReading.ReadingTime);
            }
            catch (Exception e)
            {
                Logger.WriteLine("Exception raised in DataAccumulator.Append() for Mag; " + e.Message, LogCategory.Error);

                // After logging and telling the user, the method returns the current list just as
                // it does on success.
                User.Tell("Error recording mag reading.", MessageTypes.Error);
                return Readings;
            }

            return Readings;
        }
    }
}
