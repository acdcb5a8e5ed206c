using System.Collections.Generic;

namespace TopDown.Collections
{
    /// <summary>
    /// Keeps the N values with the lowest keys (e.g. the best E-values).
    /// </summary>
    public class LowestNCollection<TKey, TValue> : BestNCollection<TKey, TValue>
    {
        public LowestNCollection(int capacity) : base(capacity, Comparer<TKey>.Default)
        {
        }
    }
}
