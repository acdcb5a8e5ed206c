using System.Collections.Generic;

namespace TopDown.Collections
{
    /// <summary>
    /// Orders the other way round from the default comparer: larger values first.
    /// </summary>
    public class ReverseComparer<T> : IComparer<T>
    {
        public int Compare(T x, T y) => Comparer<T>.Default.Compare(y, x);
    }
}
