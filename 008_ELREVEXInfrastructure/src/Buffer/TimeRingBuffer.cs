/*
 * Adds nearest-time lookup to RingBuffer, using a caller-supplied selector to read each item's
 * time; an empty buffer yields null.
 */
using System;

namespace ELREVEX.Infrastructure.Buffer
{
    public class TimeRingBuffer<T> : RingBuffer<T> where T : class
    {
        public Func<T, DateTime> GetTime { get; }

        public TimeRingBuffer(int capacity, Func<T, DateTime> getTimeFunc) : base(capacity)
        {
            GetTime = getTimeFunc;
        }

        public T FindClosest(DateTime time)
        {
            if (Count == 0)
                return null;

            TimeSpan diff = TimeSpan.MaxValue;
            T closest = this[0];

            foreach (var item in this)
            {
                var itemDiff = time.Subtract(GetTime(item)).Duration();
                // The scan halts once the distance starts growing, so the result is the true
                // nearest only if items enumerate in time order.
                if (itemDiff > diff)
                    break;

                diff = itemDiff;
                closest = item;
            }

            return closest;
        }
    }
}
