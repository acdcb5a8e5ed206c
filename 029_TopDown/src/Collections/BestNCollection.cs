using System.Collections;
using System.Collections.Generic;

namespace TopDown.Collections
{
    /// <summary>
    /// Keeps the N values whose keys come first under the comparer. Values with equal keys keep
    /// the order they were added in; the last one added drops out first.
    /// </summary>
    public abstract class BestNCollection<TKey, TValue> : IBestNCollection<TKey, TValue>
    {
        private readonly List<KeyValuePair<TKey, TValue>> _items = new List<KeyValuePair<TKey, TValue>>();
        private readonly IComparer<TKey> _comparer;

        protected BestNCollection(int capacity, IComparer<TKey> comparer)
        {
            Capacity = capacity;
            _comparer = comparer;
        }

        public int Capacity { get; }

        public int Count => _items.Count;

        public bool Add(TKey key, TValue value)
        {
            if (Capacity <= 0)
            {
                return false;
            }

            // Insert after every item whose key is not worse, so equal keys stay in arrival order.
            var index = _items.Count;
            while (index > 0 && _comparer.Compare(key, _items[index - 1].Key) < 0)
            {
                index--;
            }

            if (index >= Capacity)
            {
                return false;
            }

            _items.Insert(index, new KeyValuePair<TKey, TValue>(key, value));
            if (_items.Count > Capacity)
            {
                _items.RemoveAt(_items.Count - 1);
            }

            return true;
        }

        public bool Remove(TValue value)
        {
            var index = _items.FindIndex(x => EqualityComparer<TValue>.Default.Equals(x.Value, value));
            if (index < 0)
            {
                return false;
            }

            _items.RemoveAt(index);
            return true;
        }

        public void Clear()
        {
            _items.Clear();
        }

        public IEnumerator<TValue> GetEnumerator()
        {
            foreach (var item in _items)
            {
                yield return item.Value;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
