using System;
using System.Collections.Generic;

namespace ELREVEX.Infrastructure.Buffer
{
    /// <summary>
    /// Generic form of the magnetic reading buffer: callers provide the timestamp selector and the
    /// merge action, and items stay ordered by that timestamp.
    /// </summary>
    public class SortedBuffer<T>
    {        
        // Internal storage for sorted items
        private readonly LinkedList<T> _buffer = new LinkedList<T>();

        // Timestamp tolerance for considering two readings as equal
        private readonly TimeSpan _timeTolerance;
        private readonly Func<T, DateTime> _getTime;
        private readonly Action<T, T> _mergeAction;

        /**
         * Gets or sets the maximum capacity of the buffer (length of the railway track).
         */
        public int Capacity { get; set; }

        /**
         * Gets the current count of items in the buffer (length of the railway track).
         */
        public int Length => _buffer.Count;

        public SortedBuffer(int capacity, Func<T, DateTime> getTime, Action<T, T> mergeAction, TimeSpan? timeTolerance = null)
        {
            Capacity = capacity;
            _getTime = getTime ?? throw new ArgumentNullException(nameof(getTime));
            _mergeAction = mergeAction ?? throw new ArgumentNullException(nameof(mergeAction));
            // The default tolerance of 10 ms matches the magnetic reading buffer; two items 10 ms
            // apart still count as equal because the comparison is inclusive.
            _timeTolerance = timeTolerance ?? TimeSpan.FromMilliseconds(10); // default tolerance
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
        public T First()
        {
            // For value types an empty buffer returns default, which cannot be told apart from a
            // stored default value.
            return Length == 0 ? default : _buffer.First.Value;
        }

        /**
         * Gets the newest magnetic reading in the buffer without removal.
         */
        public T Last()
        {
            return Length == 0 ? default : _buffer.Last.Value;
        }

        /**
         * Removes the oldest magnetic reading in the buffer.
         */
        public T RemoveFirst()
        {
            if (_buffer.Count == 0)
            {
                return default;
            }

            var oldest = _buffer.First.Value;
            _buffer.RemoveFirst();
            return oldest;
        }

        /**
         * Checks if the readings are sorted based on timestamp?
         */
        public bool IsSorted()
        {
            var node = _buffer.First;
            var previous = node;

            while (node != null)
            {
                if (_getTime(node.Value) < _getTime(previous.Value))
                {
                    return false;
                }
                previous = node;
                node = node.Next;
            }
            return true;
        }

        /**
         * Returns an enumerator over the items, oldest first.
         */
        public IEnumerator<T> GetEnumerator()
        {
            return _buffer.GetEnumerator();
        }

        /**
         * Merges incoming item in buffer.
         * With identical timestamp:           -> merge.
         * Without identical timestamp:        -> place a new one.
         * Arrives later than some item:       -> place after the latest item not later than its timestamp.
         * Arrives before all items:           -> place in front.
         * Returns true if merged into an existing item.
         */
        public bool MergeItem(T newItem)
        {
            var closest = FindClosest(_getTime(newItem));

            if (closest == null)
            {
                // An item earlier than every stored one is still merged into the oldest item when
                // within tolerance rather than being placed in front.
                if (Length > 0 && VirtuallyEquals(_getTime(First()), _getTime(newItem)))
                {
                    // The merge action receives the stored item first and the incoming item
                    // second; the incoming item is not stored.
                    _mergeAction(First(), newItem); // VirtuallyEquals
                    return true;
                }
                _buffer.AddFirst(newItem); // In-front
            }
            else
            {
                if (VirtuallyEquals(_getTime(closest.Value), _getTime(newItem)))
                {
                    _mergeAction(closest.Value, newItem); // VirtuallyEquals
                    return true;
                }
                // Inserting after the newest item not later than the new one keeps ascending
                // order, so IsSorted stays true.
                _buffer.AddAfter(closest, newItem); // doesn't VirtuallyEquals
            }
            return false;
        }

        public bool DequeueOverflow(out T nextItem)
        {
            nextItem = default;
                   
            if (_buffer.Count > Capacity)
            {
                nextItem = RemoveFirst();
            }
            // The result compares against default, so a released item that equals default, such as
            // a null reference or 0, reports false even though it was removed.
            return !EqualityComparer<T>.Default.Equals(nextItem, default);
        }

        private LinkedListNode<T> FindClosest(DateTime targetTime)
        {
            var closest = _buffer.Last;
            while (closest != null && _getTime(closest.Value) > targetTime)
            {
                closest = closest.Previous;
            }
            return closest;
        }

        private bool VirtuallyEquals(DateTime t1, DateTime t2)
        {
            // Inclusive on both sides: with a 10 ms tolerance, 12:00:00.000 and 12:00:00.010 count
            // as equal.
            return Math.Abs((t1 - t2).TotalMilliseconds) <= _timeTolerance.TotalMilliseconds;
        }

        /**
         * Print the buffer content to console.
         */
        public void Print(string indent = "")
        {
            var node = _buffer.First;
            while (node != null)
            {
                Console.WriteLine($"{indent}  {_getTime(node.Value):HH:mm:ss.fff}  ");
                node = node.Next;
            }
        }
        /// <summary>
        /// Scans the whole list and keeps the last match, so the result is the zero-based position
        /// of the newest matching item, or -1 when none match.
        /// </summary>
        public int FindIndexOfLast(Func<T, bool> searchCondition)
        {
            int index = -1;
            int currentIndex = 0;

            foreach (var item in _buffer)
            {
                if (searchCondition(item))
                {
                    index = currentIndex;
                }
                currentIndex++;
            }
            return index;
        }
    }
}
