using System;
using System.Collections.Generic;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Infrastructure.Buffer
{
    /// <summary>
    /// Buffer class handling sorted Magnetic Readings based on timestamps in ascending order.
    /// The newest reading is placed on top of the buffer.
    /// </summary>
    public class SortedMagReadingBuffer
    {
        // Internal storage for sorted Magnetic Readings
        private readonly LinkedList<MagReadingVO> _buffer = new LinkedList<MagReadingVO>();

        // Timestamp tolerance for considering two readings as equal
        private TimeSpan TimeTolerance = TimeSpan.FromMilliseconds(10); // adjust as needed

        /**
         * Gets or sets the maximum capacity of the buffer (length of the railway track).
         */
        public int Capacity { get; set; }

        /**
         * Gets the current count of items in the buffer (length of the railway track).
         */
        public int Length => _buffer?.Count ?? 0;

        /// <summary>
        /// Capacity is not checked here; zero or a negative value makes every DequeueOverflow call
        /// release the oldest reading.
        /// </summary>
        public SortedMagReadingBuffer(int capacity)
        {
            Capacity = capacity;
        }

        /**
         * Clears all magnetic readings from the buffer.
         */
        public void Clear()
        {
            _buffer.Clear();
        }

        /**
         * Gets the oldest magnetic reading in the buffer without removal.
         */
        public MagReadingVO First()
        {
            if (Length == 0)
            {
                return null;
            }
            // First is the oldest reading because MergeReading keeps ascending ReadingTime order.
            return _buffer.First.Value;
        }

        /**
         * Gets the newest magnetic reading in the buffer without removal.
         */
        public MagReadingVO Last()
        {
            if (Length == 0)
            {
                return null;
            }
            return _buffer.Last.Value;
        }

        /**
         * Removes the oldest magnetic reading in the buffer.
         */
        public MagReadingVO RemoveFirst()
        {
            if (_buffer.Count == 0)
            {
                return null;
            }

            var oldest = _buffer.First?.Value;
            _buffer.RemoveFirst();
            return oldest;
        }

        /**
         * Checks if the readings are sorted based on timestamp?
         */
        public bool IsSorted()
        {
            // An empty buffer leaves node null, so the loop never runs and it counts as sorted;
            // the first pass compares the head with itself.
            var node = _buffer.First;
            var previous = node;

            while (node != null)
            {
                if (node.Value.ReadingTime < previous.Value.ReadingTime)
                {
                    return false;
                }
                previous = node;
                node = node.Next;
            }
            return true;
        }

        /**
         * Returns an enumerator over the readings, oldest first.
         */
        public IEnumerator<MagReadingVO> GetEnumerator()
        {
            return _buffer.GetEnumerator();
        }

        /**
         * Merges incoming magnetic reading in buffer.
         * With identical timestamp:           -> merge.
         * Without identical timestamp:        -> place a new one.
         * Arrives later than some reading:    -> place after the latest reading not later than its timestamp.
         * Arrives before all readings:        -> place in front.
         * Returns true if merged into an existing reading.
         */
        public bool MergeReading(MagReadingVO newVo)
        {
            // Searching from the newest end keeps in-order arrivals cheap: a reading newer than
            // all others stops at the first node checked.
            var closest = FindClosest(newVo.ReadingTime);

            if (closest == null)
            {
                // A reading older than every stored one may still fall within TimeTolerance of the
                // oldest, so that case is checked before adding it at the front.
                if (Length > 0 && First().ReadingTime.VirtuallyEquals(newVo.ReadingTime, TimeTolerance))
                {
                    First().MergeReading(newVo);  // VirtuallyEquals
                    return true;
                }

                _buffer.AddFirst(newVo);          // In-front
            }
            else
            {
                // Only the closest earlier-or-equal neighbour is compared; a later neighbour
                // within tolerance is not merged and gets its own node.
                if (closest.Value.ReadingTime.VirtuallyEquals(newVo.ReadingTime, TimeTolerance))
                {
                    closest.Value.MergeReading(newVo);  // VirtuallyEquals
                    return true;
                }

                // Adding after the newest reading not later than the new time keeps the list in
                // ascending order, and equal times end up in arrival order.
                _buffer.AddAfter(closest, newVo);        // doesn't VirtuallyEquals
            }
            return false;
        }

        public bool DequeueOverflow(out MagReadingVO nextVo)
        {
            nextVo = null;
                   
            // Only one reading is released per call, so callers loop while this returns true to
            // bring Length back down to Capacity.
            if (_buffer.Count > Capacity)
            {
                nextVo = RemoveFirst();
            }
            return nextVo != null;
        }

        /**
         * Finds the newest reading not later than the target timestamp.
         * Returns null if all readings are later or the buffer is empty.
         */
        private LinkedListNode<MagReadingVO> FindClosest(DateTime targetTime)
        {
            // Returns null either when the buffer is empty or when every reading is later than
            // targetTime; MergeReading treats both as an insert at the front.
            var closest = _buffer.Last;
            while (closest != null && closest.Value.ReadingTime > targetTime)
            {
                closest = closest.Previous;
            }
            return closest;
        }

        /**
         * Print the buffer content to console.
         */
        public LinkedListNode<MagReadingVO> Print(string indent = "")
        {
            var node = _buffer.First;
            while (node != null)
            {
                Console.WriteLine($"{indent}  {node.Value.ReadingTime:HH:mm:ss.fff}  ");
                node = node.Next;
            }
            // node is always null once the loop ends, so the return value carries no reading.
            return node;
        }
    }
}
