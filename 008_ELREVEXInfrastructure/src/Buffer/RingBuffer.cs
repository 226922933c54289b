/*
 * Keeps the last Capacity items in a circular array: _start marks the oldest slot and Count how
 * many slots are filled, so logical index i maps to slot (_start + i) mod Capacity. Add fills free
 * slots until the buffer is full, then overwrites the oldest item and advances _start.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ELREVEX.Infrastructure.Buffer
{
    /// <summary>
    /// Fixed-capacity buffer: once full, each Add overwrites the oldest item.
    /// Index 0 is the oldest item; enumeration runs from oldest to newest.
    /// </summary>
    public class RingBuffer<T> : IEnumerable<T>
    {
        private readonly T[] _items;
        private int _start;

        public RingBuffer(int capacity)
        {
            if (capacity < 1)
                throw new ArgumentOutOfRangeException(nameof(capacity));
            _items = new T[capacity];
        }

        public int Capacity => _items.Length;

        public int Count { get; private set; }

        public T this[int index]
        {
            get
            {
                if (index < 0 || index >= Count)
                    throw new ArgumentOutOfRangeException(nameof(index));
                // Example with capacity 3 after adding a, b, c, d: the slots hold d, b, c and
                // _start is 1, so index 0 reads slot 1 (b) and index 2 reads slot (1 + 2) % 3 = 0
                // (d).
                return _items[(_start + index) % _items.Length];
            }
        }

        public void Add(T item)
        {
            if (Count < _items.Length)
            {
                _items[(_start + Count) % _items.Length] = item;
                Count++;
            }
            else
            {
                _items[_start] = item;
                _start = (_start + 1) % _items.Length;
            }
        }

        public void Clear()
        {
            Array.Clear(_items, 0, _items.Length);
            _start = 0;
            Count = 0;
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Reads through the indexer and rechecks Count on each step, so an Add during
            // enumeration changes what later indices return.
            for (int i = 0; i < Count; i++)
                yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
