/*
 * A numeric interval of doubles with helpers for membership, overlap, shifting and comparison, and
 * value equality on both bounds. Merge sorts intervals by minimum and uses a stack to fold
 * overlapping ones together.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TopDown
{
    public struct Range
    {
        /// <summary>
        /// DefaultRange spans every finite double, so its Middle is 0 and its Length overflows to
        /// positive infinity.
        /// </summary>
        public static readonly Range DefaultRange = new(min: double.MinValue, max: double.MaxValue);

        public readonly double _max;

        public readonly double _min;

        public Range(double min, double max)
        {
            _min = min;
            _max = max;
        }

        public double Min => _min;

        public double Max => _max;

        public double Middle => (_min + _max) / 2;

        public double Length => _max - _min;

        /// <summary>
        /// Membership is strict while Compare is inclusive: for Range(1,5), IsInRange(5) is false
        /// but Compare(5) returns 0.
        /// </summary>
        public bool IsInRange(double val) => val > _min && val < _max;

        /// <summary>
        /// Touching bounds count as overlap: Range(1,3) and Range(3,6) overlap because neither 1
        /// &gt; 6 nor 3 &lt; 3 holds.
        /// </summary>
        public bool DoesRangeOverlap(Range other) => !(_min > other._max || _max < other._min);

        public Range GetShiftedRange(double shift) => new(min: _min + shift, max: _max + shift);

        public int Compare(double val) => val < _min
            ? -1
            : val > _max
                ? 1
                : 0;

        public static bool operator ==(Range x, Range y) => x._min == y._min && x._max == y._max;

        public static bool operator !=(Range x, Range y) => !(x == y);

        public override bool Equals(object obj) => obj is Range x ? _min == x._min && _max == x._max : false;

        public override int GetHashCode() => _min.GetHashCode() & _max.GetHashCode();

        public static IEnumerable<Range> Merge(IEnumerable<Range> ranges)
        {
            // Sorting by Min means each range only has to be compared with the most recent merged
            // range, which sits on top of the stack.
            IList<Range> inputRanges = ranges.OrderBy(r => r.Min).ToList();

            Stack<Range> finalRanges = new();

            // An empty input returns the empty stack.
            if (inputRanges.Count == 0)
                return finalRanges;

            finalRanges.Push(inputRanges[0]);

            for (int i = 1; i < inputRanges.Count; i++)
            {
                Range r2 = inputRanges[i];
                Range r1 = finalRanges.Peek();

                // Touching ranges also merge, since r2.Min equal to r1.Max passes the test. For
                // example, (1,3) then (2,5) become (1,5), and (1,5) then (2,4) stay (1,5) because
                // of Math.Max.
                if (r2.Min <= r1.Max)
                {
                    _ = finalRanges.Pop();
                    Range r3 = new(min: r1.Min, max: Math.Max(r2.Max, r1.Max));
                    finalRanges.Push(r3);
                }
                else
                {
                    finalRanges.Push(r2);
                }
            }

            // A Stack enumerates from the last item pushed, so the merged ranges come back in
            // descending order of Min.
            return finalRanges;
        }
    }
}
