/*
 * Holds a point set as two parallel arrays sorted by ascending x, filled only through SetPoints,
 * and answers index lookups, lower-bound searches and y extremes over them. Every search goes
 * through FindPoint's binary search, which is only correct because SetPoints leaves x in
 * non-decreasing order. Empty data is allowed: the extremes then give 0, and the Find methods
 * other than FindPoint give -1.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Base of the point arrays the traces plot: x, y pairs kept in ascending x order, with the
    /// searches of IXYData worked on that order.
    /// </summary>
    public abstract class XYData : IXYData
    {
        /// <summary>
        /// Empty arrays rather than null let Length and the searches work before any points are
        /// set.
        /// </summary>
        private double[] _x = new double[0];
        private double[] _y = new double[0];

        public int Length
        {
            get { return _x.Length; }
        }

        public int CountAdditionalPoints { get; set; }

        public double X(int index)
        {
            return _x[index];
        }

        public double Y(int index)
        {
            return _y[index];
        }

        /// <summary>
        /// Stores the points, sorted by x (a stable sort, so equal x keep their order).
        /// </summary>
        protected void SetPoints(double[] x, double[] y)
        {
            int[] order = new int[x.Length];
            for (int i = 0; i < order.Length; i++)
            {
                order[i] = i;
            }

            // Array.Sort is not stable; its result only seeds the list that the stable comparison
            // below orders completely.
            double[] keys = (double[])x.Clone();
            Array.Sort(keys, order);
            bool sorted = true;
            // Input that is already non-decreasing is copied as it is, which skips the reorder.
            for (int i = 1; i < x.Length; i++)
            {
                if (x[i] < x[i - 1])
                {
                    sorted = false;
                    break;
                }
            }

            if (sorted)
            {
                _x = (double[])x.Clone();
                _y = (double[])y.Clone();
                return;
            }

            List<int> stable = new List<int>(order);
            stable.Sort(delegate(int a, int b)
            {
                // Ties in x fall back to the original index, which makes the order stable: x 3, 1,
                // 3 with y a, b, c becomes x 1, 3, 3 with y b, a, c.
                int c = x[a].CompareTo(x[b]);
                return c != 0 ? c : a.CompareTo(b);
            });
            _x = new double[x.Length];
            _y = new double[x.Length];
            for (int i = 0; i < stable.Count; i++)
            {
                _x[i] = x[stable[i]];
                _y[i] = y[stable[i]];
            }
        }

        /// <summary>
        /// Lower bound: the first index whose x is not below the target, or Length when all are
        /// below. For x 1, 2, 2, 5 the target 2 gives 1, 3 gives 3 and 6 gives 4.
        /// </summary>
        public int FindPoint(double x)
        {
            int low = 0;
            int high = _x.Length;
            while (low < high)
            {
                int mid = (low + high) / 2;
                if (_x[mid] < x)
                {
                    low = mid + 1;
                }
                else
                {
                    high = mid;
                }
            }

            return low;
        }

        public int FindFirstPeak(double start)
        {
            int index = FindPoint(start);
            return index < _x.Length ? index : -1;
        }

        public int FindFirstPointAfterStart(double start, double end)
        {
            int index = FindPoint(start);
            // A point exactly at start counts; the result is -1 when the first point at or after
            // start lies beyond end.
            return index < _x.Length && _x[index] <= end ? index : -1;
        }

        public double GetMaximumY()
        {
            return _y.Length == 0 ? 0 : Max(0, _y.Length - 1);
        }

        public double GetMinimumY()
        {
            if (_y.Length == 0)
            {
                return 0;
            }

            double min = _y[0];
            for (int i = 1; i < _y.Length; i++)
            {
                min = Math.Min(min, _y[i]);
            }

            return min;
        }

        /// <summary>
        /// Largest y of the points with x inside start..end; 0 when no point lies there.
        /// </summary>
        public double GetMaximumYOverXRange(double start, double end)
        {
            int first = FindPoint(start);
            int last = first;
            // last ends one past the final point with x at most end. When start exceeds end or
            // nothing lies in the range, last stays equal to first and the result is 0.
            while (last < _x.Length && _x[last] <= end)
            {
                last++;
            }

            return last > first ? Max(first, last - 1) : 0;
        }

        private double Max(int first, int last)
        {
            // Both bounds are inclusive and must lie within the array; the callers check for
            // emptiness first.
            double max = _y[first];
            for (int i = first + 1; i <= last; i++)
            {
                max = Math.Max(max, _y[i]);
            }

            return max;
        }
    }
}
