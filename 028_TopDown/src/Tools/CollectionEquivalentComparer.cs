using System.Collections.Generic;
using System.Linq;

namespace TopDown.Tools
{
    /// <summary>
    /// Two collections are equivalent when they hold the same items the same number of times, in
    /// any order, items compared by the given comparer.
    /// </summary>
    public class CollectionEquivalentComparer<T> : IEqualityComparer<IEnumerable<T>>
    {
        private readonly IEqualityComparer<T> _itemComparer;

        public CollectionEquivalentComparer(IEqualityComparer<T> itemComparer)
        {
            _itemComparer = itemComparer;
        }

        public bool Equals(IEnumerable<T> x, IEnumerable<T> y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;

            var counts = new Dictionary<T, int>(_itemComparer);
            int nulls = 0;
            foreach (var item in x)
            {
                if (item == null) { nulls++; continue; }
                counts[item] = counts.TryGetValue(item, out var n) ? n + 1 : 1;
            }

            foreach (var item in y)
            {
                if (item == null) { nulls--; continue; }
                if (!counts.TryGetValue(item, out var n) || n == 0) return false;
                counts[item] = n - 1;
            }

            return nulls == 0 && counts.Values.All(n => n == 0);
        }

        /// <summary>
        /// Order-independent: the item hashes are summed.
        /// </summary>
        public int GetHashCode(IEnumerable<T> obj)
        {
            unchecked
            {
                int hash = 0;
                foreach (var item in obj)
                    hash += item == null ? 0 : _itemComparer.GetHashCode(item);
                return hash;
            }
        }
    }
}
