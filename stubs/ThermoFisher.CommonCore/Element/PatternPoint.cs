// Stand-in for the instrument vendor's data SDK (element and isotope-simulation types), written from
// the callers in ThermoFisher.CommonCore.Element; not the vendor's code.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// A point of an isotope pattern: mass and abundance.
    /// </summary>
    [Serializable]
    public struct PatternPoint
    {
        public double Mass { get; set; }

        public double Abundance { get; set; }

        public override string ToString()
        {
            return Mass.ToString("F5") + " " + Abundance.ToString("G6");
        }

        public static void SortInMassOrder(PatternPoint[] data, bool mayUseThreads)
        {
            SortInMassOrder(data, 0, data.Length, mayUseThreads);
        }

        /// <summary>
        /// Sorts count points from start by increasing mass. With mayUseThreads, a large range is
        /// sorted in two halves on two threads and then merged.
        /// </summary>
        public static void SortInMassOrder(PatternPoint[] data, int start, int count, bool mayUseThreads)
        {
            if (!mayUseThreads || count < 100000)
            {
                Array.Sort(data, start, count, MassComparer.Instance);
                return;
            }

            int half = count / 2;
            Parallel.Invoke(
                () => Array.Sort(data, start, half, MassComparer.Instance),
                () => Array.Sort(data, start + half, count - half, MassComparer.Instance));
            var merged = new PatternPoint[count];
            int a = start, b = start + half, endA = start + half, endB = start + count, m = 0;
            while (a < endA && b < endB)
            {
                merged[m++] = data[a].Mass <= data[b].Mass ? data[a++] : data[b++];
            }
            while (a < endA)
            {
                merged[m++] = data[a++];
            }
            while (b < endB)
            {
                merged[m++] = data[b++];
            }
            Array.Copy(merged, 0, data, start, count);
        }

        /// <summary>
        /// Sorts count points from start by increasing abundance.
        /// </summary>
        public static void SortInAbundanceOrder(PatternPoint[] data, int start, int count)
        {
            Array.Sort(data, start, count, AbundanceComparer.Instance);
        }

        private sealed class MassComparer : IComparer<PatternPoint>
        {
            public static readonly MassComparer Instance = new MassComparer();

            public int Compare(PatternPoint x, PatternPoint y)
            {
                return x.Mass.CompareTo(y.Mass);
            }
        }

        private sealed class AbundanceComparer : IComparer<PatternPoint>
        {
            public static readonly AbundanceComparer Instance = new AbundanceComparer();

            public int Compare(PatternPoint x, PatternPoint y)
            {
                return x.Abundance.CompareTo(y.Abundance);
            }
        }
    }
}
