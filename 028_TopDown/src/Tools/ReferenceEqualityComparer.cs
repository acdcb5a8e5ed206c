using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace TopDown.Tools
{
    /// <summary>
    /// Items are equal only when they are the same instance.
    /// </summary>
    public class ReferenceEqualityComparer<T> : IEqualityComparer<T> where T : class
    {
        public bool Equals(T x, T y) => ReferenceEquals(x, y);

        public int GetHashCode(T obj) => RuntimeHelpers.GetHashCode(obj);
    }
}
