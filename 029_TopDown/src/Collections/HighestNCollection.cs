using System.Collections.Generic;

namespace TopDown.Collections
{
    /// <summary>
    /// Keeps the N values with the highest keys (e.g. the best scores).
    /// </summary>
    public class HighestNCollection<TKey, TValue> : BestNCollection<TKey, TValue>
    {
        public HighestNCollection(int capacity) : base(capacity, new ReverseComparer<TKey>())
        {
        }
    }
}
