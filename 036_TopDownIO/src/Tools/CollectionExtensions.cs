using System;
using System.Collections.Generic;

namespace TopDown.Tools
{
    /// <summary>
    /// Collection helpers that build the result at once, so it can be kept as a collection.
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// Projects each item into a new list of the same order and size.
        /// </summary>
        public static ICollection<TResult> Select<TSource, TResult>(ICollection<TSource> source, Func<TSource, TResult> selector)
        {
            var result = new List<TResult>(source.Count);

            foreach (var item in source)
            {
                result.Add(selector(item));
            }

            return result;
        }
    }
}
