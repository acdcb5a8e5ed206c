using System;
using System.Collections.Generic;
using System.Threading;

namespace TopDown.Tools
{
    /// <summary>
    /// Random helpers for decoys. The shared generator is one per thread, so parallel callers do
    /// not share state.
    /// </summary>
    public static class RandomUtility
    {
        private static readonly ThreadLocal<Random> _random = new ThreadLocal<Random>(() => new Random());

        /// <summary>
        /// A value from 0 up to, but not including, maxValue.
        /// </summary>
        public static int GetRandomInt(int maxValue) => _random.Value.Next(maxValue);

        public static double GetRandomDouble() => _random.Value.NextDouble();

        /// <summary>
        /// The numbers 0 to length - 1 in random order (Fisher-Yates). The given generator is used
        /// when there is one.
        /// </summary>
        public static int[] GetRandomPermutation(int length, Random random = null)
        {
            random ??= _random.Value;

            var permutation = new int[length];
            for (int i = 0; i < length; i++)
            {
                permutation[i] = i;
            }

            for (int i = length - 1; i > 0; i--)
            {
                Swap(permutation, i, random.Next(i + 1));
            }

            return permutation;
        }

        /// <summary>
        /// One key drawn with probability proportional to its value (the values need not sum to
        /// one).
        /// </summary>
        public static T PickRandom<T>(this IDictionary<T, double> weights)
        {
            double total = 0;
            foreach (var weight in weights.Values)
            {
                total += weight;
            }

            double pick = GetRandomDouble() * total;
            T last = default;
            foreach (var pair in weights)
            {
                last = pair.Key;
                pick -= pair.Value;
                if (pick < 0)
                {
                    return pair.Key;
                }
            }

            // Rounding can leave a sliver past the last key; that falls to the last key.
            return last;
        }

        public static void Swap<T>(IList<T> list, int index1, int index2)
        {
            (list[index1], list[index2]) = (list[index2], list[index1]);
        }

        /// <summary>
        /// A generator seeded from the accession, the sequence and the seed, so the same inputs give
        /// the same random numbers on every run.
        /// </summary>
        public static Random GenerateRandom(string accession, string sequence, int seed)
        {
            unchecked
            {
                int hash = 17;
                foreach (var c in (accession ?? string.Empty) + "|" + (sequence ?? string.Empty))
                {
                    hash = hash * 31 + c;
                }

                return new Random(hash * 31 + seed);
            }
        }
    }
}
