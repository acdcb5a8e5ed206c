using System.Collections.Generic;
using System.Linq;

namespace TopDown.Tools
{
    /// <summary>
    /// Small helpers over sequences and collections.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// True when the sequence is there and holds at least one item.
        /// </summary>
        public static bool IsNotNullAndAny<T>(this IEnumerable<T> items)
        {
            return items != null && items.Any();
        }

        /// <summary>
        /// Adds every item, in order, to a collection that has no AddRange of its own.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// Removes every item that matches, from a collection that has no RemoveAll of its own.
        /// </summary>
        public static void RemoveAll<T>(this ICollection<T> items, System.Predicate<T> match)
        {
            foreach (var item in items.Where(x => match(x)).ToList())
            {
                items.Remove(item);
            }
        }
    }
}
