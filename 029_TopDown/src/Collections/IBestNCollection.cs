using System.Collections.Generic;

namespace TopDown.Collections
{
    /// <summary>
    /// Keeps at most N values, the ones with the best keys; enumerates them best first.
    /// </summary>
    public interface IBestNCollection<TKey, TValue> : IEnumerable<TValue>
    {
        int Capacity { get; }

        int Count { get; }

        /// <summary>
        /// Returns false when the collection is full and the key is not better than the worst kept.
        /// </summary>
        bool Add(TKey key, TValue value);

        bool Remove(TValue value);

        void Clear();
    }
}
