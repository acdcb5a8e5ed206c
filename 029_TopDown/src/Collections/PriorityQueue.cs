/*
 * Keeps priority-value pairs in a list laid out as a binary heap under the given comparison: the
 * children of index i sit at 2i+1 and 2i+2, and no child ranks above its parent. Add appends a
 * pair and sifts it up. DequeueWithPriority takes the root, moves the last pair into its place and
 * sifts that pair down. Dequeue is DequeueWithPriority without the priority.
 */
using System;
using System.Collections.Generic;

namespace TopDown.Collections
{
    /// <summary>
    /// Binary heap that hands out the value with the highest priority under the given comparison
    /// first; pass a reversed comparison to take the lowest first.
    /// </summary>
    public class PriorityQueue<TPriority, TValue>
    {
        private readonly List<KeyValuePair<TPriority, TValue>> _heap;
        private readonly Comparison<TPriority> _comparison;

        public PriorityQueue(Comparison<TPriority> comparison) : this(0, comparison)
        {
        }

        public PriorityQueue(int capacity, Comparison<TPriority> comparison)
        {
            _heap = new List<KeyValuePair<TPriority, TValue>>(capacity);
            _comparison = comparison;
        }

        public int Count => _heap.Count;

        public bool IsEmpty() => _heap.Count == 0;

        public void Add(TPriority priority, TValue value)
        {
            _heap.Add(new KeyValuePair<TPriority, TValue>(priority, value));

            var child = _heap.Count - 1;
            while (child > 0)
            {
                // Sift up, for example the parent of index 5 is (5 - 1) / 2 = 2; the new pair
                // climbs only while it ranks strictly above its parent, so an equal priority stops
                // it.
                var parent = (child - 1) / 2;
                if (_comparison(_heap[child].Key, _heap[parent].Key) <= 0)
                {
                    break;
                }

                (_heap[child], _heap[parent]) = (_heap[parent], _heap[child]);
                child = parent;
            }
        }

        public TValue Dequeue() => DequeueWithPriority().Value;

        /// <summary>
        /// An empty queue throws InvalidOperationException.
        /// </summary>
        public KeyValuePair<TPriority, TValue> DequeueWithPriority()
        {
            if (_heap.Count == 0)
            {
                throw new InvalidOperationException("The queue is empty.");
            }

            var top = _heap[0];
            var last = _heap.Count - 1;
            // Moving the last pair into the root before removing it keeps the list without gaps;
            // with one pair both indices are 0 and the list simply empties.
            _heap[0] = _heap[last];
            _heap.RemoveAt(last);

            var parent = 0;
            while (true)
            {
                var left = 2 * parent + 1;
                if (left >= _heap.Count)
                {
                    break;
                }

                // Takes the higher-ranked child; when the two children tie or there is no right
                // child, the left one is taken.
                var best = left + 1 < _heap.Count && _comparison(_heap[left + 1].Key, _heap[left].Key) > 0 ? left + 1 : left;
                if (_comparison(_heap[best].Key, _heap[parent].Key) <= 0)
                {
                    break;
                }

                (_heap[best], _heap[parent]) = (_heap[parent], _heap[best]);
                parent = best;
            }

            return top;
        }
    }
}
