/*
 * Nests dictionaries so values can be looked up by two or three keys. The three-key type holds a
 * two-key dictionary for each first key. The setters and Add create any missing inner level on
 * demand, getters never do, and GetValues flattens every level into one sequence.
 */
using System.Collections.Generic;
using System.Linq;

namespace TopDown.Collections
{
    /// <summary>
    /// A dictionary keyed by two keys: the first key gives the inner dictionary of the second.
    /// </summary>
    public class MultiKeyDictionary<TKey1, TKey2, TValue> : Dictionary<TKey1, Dictionary<TKey2, TValue>>
    {
        public TValue this[TKey1 key1, TKey2 key2]
        {
            // Reading a missing pair throws KeyNotFoundException from whichever level lacks its
            // key, so call ContainsKey first when a key may be absent.
            get => this[key1][key2];
            set
            {
                if (!TryGetValue(key1, out var inner))
                {
                    inner = new Dictionary<TKey2, TValue>();
                    // With two arguments this calls the base Dictionary.Add, which cannot throw
                    // here because key1 was just found absent.
                    Add(key1, inner);
                }

                // Assigning through the indexer overwrites an existing value for key2, unlike Add
                // below.
                inner[key2] = value;
            }
        }

        /// <summary>
        /// Adding a pair of keys already present throws, as Dictionary.Add does.
        /// </summary>
        public void Add(TKey1 key1, TKey2 key2, TValue value)
        {
            if (!TryGetValue(key1, out var inner))
            {
                inner = new Dictionary<TKey2, TValue>();
                Add(key1, inner);
            }

            inner.Add(key2, value);
        }

        /// <summary>
        /// A missing first key returns false without creating an inner level.
        /// </summary>
        public bool ContainsKey(TKey1 key1, TKey2 key2) => TryGetValue(key1, out var inner) && inner.ContainsKey(key2);

        /// <summary>
        /// Values come in the dictionaries' own enumeration order, grouped by first key.
        /// </summary>
        public IEnumerable<TValue> GetValues() => Values.SelectMany(x => x.Values);
    }

    /// <summary>
    /// A dictionary keyed by three keys, nested one key at a time.
    /// </summary>
    public class MultiKeyDictionary<TKey1, TKey2, TKey3, TValue> : Dictionary<TKey1, MultiKeyDictionary<TKey2, TKey3, TValue>>
    {
        public TValue this[TKey1 key1, TKey2 key2, TKey3 key3]
        {
            // For example, this[a, b, c] reads this[a] and then that inner dictionary's [b, c],
            // which reads [b] and then [c].
            get => this[key1][key2, key3];
            set
            {
                if (!TryGetValue(key1, out var inner))
                {
                    inner = new MultiKeyDictionary<TKey2, TKey3, TValue>();
                    Add(key1, inner);
                }

                inner[key2, key3] = value;
            }
        }

        public void Add(TKey1 key1, TKey2 key2, TKey3 key3, TValue value)
        {
            if (!TryGetValue(key1, out var inner))
            {
                inner = new MultiKeyDictionary<TKey2, TKey3, TValue>();
                Add(key1, inner);
            }

            inner.Add(key2, key3, value);
        }

        public bool ContainsKey(TKey1 key1, TKey2 key2, TKey3 key3) => TryGetValue(key1, out var inner) && inner.ContainsKey(key2, key3);

        /// <summary>
        /// Flattens through both inner levels.
        /// </summary>
        public IEnumerable<TValue> GetValues() => Values.SelectMany(x => x.GetValues());
    }
}
