/*
 * Hands out pooled arrays of any element type, keeping one ArrayPool per type that is created on
 * first Rent with the configured maximum array size and arrays per bucket. Each rent comes back
 * wrapped in Array<T>, which records the requested length and gives the buffer back to its pool on
 * Dispose, so callers hold it in a using block.
 */
using System.Buffers;
using System.Collections;

namespace TopDown.Cadmium
{
    public class ArrayPoolHelper
    {
        private object _lock;
        /// <summary>
        /// Maps each element type to its ArrayPool&lt;T&gt;, stored as object because the pools
        /// differ in type; Rent and Return cast it back.
        /// </summary>
        private IDictionary<Type, object> _arrayPools;
        private int _maxSize;
        private int _maxArraysPerBucket;

        public ArrayPoolHelper(int maxSize, int maxArraysPerBucket)
        {
            _lock = new();
            _arrayPools = new Dictionary<Type, object>();
            _maxSize = maxSize;
            _maxArraysPerBucket = maxArraysPerBucket;
        }

        public Array<T> Rent<T>(int length)
        {
            // The lock covers the check-then-add so two threads renting a new type don't both
            // create and add a pool.
            lock (_lock)
            {
                ArrayPool<T> pool;
                if (!_arrayPools.ContainsKey(typeof(T)))
                {
                    pool = ArrayPool<T>.Create(_maxSize, _maxArraysPerBucket);
                    _arrayPools.Add(typeof(T), pool);
                }
                else
                {
                    pool = (ArrayPool<T>)_arrayPools[typeof(T)];
                }
                // ArrayPool.Rent can return a longer array than asked for, so the requested length
                // travels separately in the wrapper.
                return new(pool.Rent(length), length, this);
            }
        }

        /// <summary>
        /// Clears the array as it goes back to the pool, so a later renter sees default values.
        /// </summary>
        public void Return<T>(T[] array)
        {
            ((ArrayPool<T>)_arrayPools[typeof(T)]).Return(array, true);
        }

        public class Array<T> : IDisposable, IEnumerable<T>
        {
            private T[] _array;
            private ArrayPoolHelper _arrayPoolHelper;
            public Array(T[] array, int length, ArrayPoolHelper arrayPoolHelper)
            {
                _array = array;
                Length = length;
                _arrayPoolHelper = arrayPoolHelper;
            }

            /// <summary>
            /// The requested length; GetFullArray and the indexer work on the whole rented buffer,
            /// which may be longer.
            /// </summary>
            public int Length { get; private set; }

            public T this[int index] { get { return _array[index]; } set { _array[index] = value; } }

            public void Dispose()
            {
                _arrayPoolHelper.Return(_array);
            }

            public T[] GetFullArray()
            {
                return _array;
            }

            public IEnumerator<T> GetEnumerator()
            {
                // Enumeration stops at Length and skips any extra pooled elements.
                for (int i = 0; i < Length; i++)
                {
                    yield return _array[i];
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
