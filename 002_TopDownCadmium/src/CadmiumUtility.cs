/*
 * Adds IndexOf to any sequence, matching items by the type's default equality comparer.
 */
using TopDown.Tools;

namespace TopDown.Cadmium
{
    public static class CadmiumUtility
    {
        public static int IndexOf<T>(this IEnumerable<T> items, T item)
        {
            return MathUtility.FindIndex(items, n => EqualityComparer<T>.Default.Equals(item, n));
        }
    }
}
