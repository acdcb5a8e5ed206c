/*
 * Holds peak points as a copy sorted by position, so FindFirstPeak can binary search; FindPoint,
 * FindFirstPointAfterStart and the range limits build on that index. Append does not sort again,
 * so the order holds only if appended positions are not below the existing ones.
 */
using System;
using System.Collections.Generic;
using ThermoFisher.CommonCore.MassSpecPlot;

namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Peaks trace data held in an array of points, kept in increasing position.
    /// </summary>
    public class PeaksPointArray : IPeaksTraceData
    {
        private PeaksPoint[] _points;

        public PeaksPointArray(PeaksPoint[] points)
        {
            // Copies the input so later changes to the caller's array do not reach this one; null
            // gives an empty array.
            _points = (PeaksPoint[])(points ?? new PeaksPoint[0]).Clone();
            // Array.Sort is not stable, so points with equal positions may come out in any order.
            Array.Sort(_points, (a, b) => a.Position.CompareTo(b.Position));
        }

        public PeaksPoint this[int index] => _points[index];

        public int Length => _points.Length;

        public int CountAdditionalPoints { get; set; }

        /// <summary>
        /// Adds points after the existing ones (they are to have larger positions) and counts
        /// them in CountAdditionalPoints.
        /// </summary>
        public void Append(PeaksPoint[] points)
        {
            if (points == null || points.Length == 0)
            {
                return;
            }

            var all = new List<PeaksPoint>(_points);
            all.AddRange(points);
            _points = all.ToArray();
            CountAdditionalPoints += points.Length;
        }

        public double X(int index)
        {
            return _points[index].Position;
        }

        public double Y(int index)
        {
            return _points[index].Intensity;
        }

        public double GetMaximumY()
        {
            return GetLimitsOfY().High;
        }

        public double GetMinimumY()
        {
            return GetLimitsOfY().Low;
        }

        public double GetMaximumYOverXRange(double start, double end)
        {
            return GetLimitsOverXRange(start, end).High;
        }

        public double GetMinimumYOverXRange(double start, double end)
        {
            return GetLimitsOverXRange(start, end).Low;
        }

        public DoubleRange GetLimitsOfY()
        {
            return Limits(0, _points.Length - 1);
        }

        public DoubleRange GetLimitsOverXRange(double start, double end)
        {
            // No point between start and end gives the range 0 to 0, as Limits also returns for an
            // empty array.
            var first = FindFirstPointAfterStart(start, end);
            if (first < 0)
            {
                return new DoubleRange(0, 0);
            }

            var last = first;
            // Because points are sorted by position, the walk can stop at the first one past end.
            while (last + 1 < _points.Length && _points[last + 1].Position <= end)
            {
                last++;
            }

            return Limits(first, last);
        }

        public int FindFirstPointAfterStart(double start, double end)
        {
            var index = FindFirstPeak(start);
            return index >= 0 && _points[index].Position <= end ? index : -1;
        }

        public int FindPoint(double x)
        {
            if (_points.Length == 0)
            {
                return -1;
            }

            // Returns the last point at or below x, or the first point when x lies below all: with
            // positions 1, 3, 5, x = 4 gives index 1, x = 0 gives 0 and x = 6 gives 2.
            var index = FindFirstPeak(x);
            if (index < 0)
            {
                return _points.Length - 1;
            }

            return _points[index].Position > x && index > 0 ? index - 1 : index;
        }

        /// <summary>
        /// The lower bound: with positions 1, 3, 5, x = 3 gives 1 and x = 4 gives 2; x above every
        /// position gives -1.
        /// </summary>
        public int FindFirstPeak(double x)
        {
            // binary search for the first position at or above x
            int low = 0, high = _points.Length;
            while (low < high)
            {
                var middle = (low + high) / 2;
                if (_points[middle].Position < x)
                {
                    low = middle + 1;
                }
                else
                {
                    high = middle;
                }
            }

            return low < _points.Length ? low : -1;
        }

        private DoubleRange Limits(int first, int last)
        {
            // An inverted pair, as GetLimitsOfY makes with last = -1 on an empty array, yields 0
            // to 0 instead of reading out of bounds.
            if (first < 0 || last < first)
            {
                return new DoubleRange(0, 0);
            }

            double low = _points[first].Intensity, high = low;
            for (var i = first + 1; i <= last; i++)
            {
                low = Math.Min(low, _points[i].Intensity);
                high = Math.Max(high, _points[i].Intensity);
            }

            return new DoubleRange(low, high);
        }
    }
}
