using System.Collections;
using System.Collections.Generic;

namespace TopDown.Collections
{
    /// <summary>
    /// Maps each key to the list of values added under it. Enumerating gives one pair per value,
    /// so a key with three values appears three times.
    /// </summary>
    public class MultiValueDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        private readonly Dictionary<TKey, List<TValue>> _dictionary = new Dictionary<TKey, List<TValue>>();

        public void Add(TKey key, TValue value)
        {
            if (!_dictionary.TryGetValue(key, out var values))
            {
                values = new List<TValue>();
                _dictionary.Add(key, values);
            }

            values.Add(value);
        }

        /// <summary>
        /// A key never added throws KeyNotFoundException.
        /// </summary>
        public IList<TValue> this[TKey key] => _dictionary[key];

        public ICollection<TKey> Keys => _dictionary.Keys;

        /// <summary>
        /// The values of each key, one list per key.
        /// </summary>
        public IEnumerable<IList<TValue>> Values => _dictionary.Values;

        /// <summary>
        /// The number of keys.
        /// </summary>
        public int Count => _dictionary.Count;

        public bool ContainsKey(TKey key) => _dictionary.ContainsKey(key);

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            foreach (var pair in _dictionary)
            {
                foreach (var value in pair.Value)
                {
                    yield return new KeyValuePair<TKey, TValue>(pair.Key, value);
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
