using System;
using System.Collections.Generic;

namespace TopDown.Tools
{
    /// <summary>
    /// Equality comparer built from a hash function and an equality function
    /// </summary>
    public class FuncEqualityComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, int> _hash;
        private readonly Func<T, T, bool> _equals;

        public FuncEqualityComparer(Func<T, int> hash, Func<T, T, bool> equals)
        {
            _hash = hash;
            _equals = equals;
        }

        public bool Equals(T x, T y)
        {
            return _equals(x, y);
        }

        public int GetHashCode(T obj)
        {
            return _hash(obj);
        }
    }
}
