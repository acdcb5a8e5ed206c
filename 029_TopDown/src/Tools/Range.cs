using System;

namespace TopDown.Tools
{
    /// <summary>
    /// Stores a range of min and max with related functions.
    /// </summary>
    public class Range
    {
        /// <summary>
        /// The public fields let callers bypass Min and Max, and nothing requires min to be no more
        /// than max.
        /// </summary>
        public Double _max, _min;

        /// <summary>
        /// Initializes a new instance of the <see cref="Range"/> class.
        /// </summary>
        /// <param name="min">The min.</param>
        /// <param name="max">The max.</param>
        public Range(Double min, Double max)
        {
            _min = min;
            _max = max;
        }

        /// <summary>
        /// Gets or sets the min.
        /// </summary>
        /// <value>The min.</value>
        public Double Min
        {
            get { return _min; }
            set { _min = value; }
        }

        /// <summary>
        /// Gets or sets the max.
        /// </summary>
        /// <value>The max.</value>
        public Double Max
        {
            get { return _max; }
            set { _max = value; }
        }

        public double Middle
        {
            // For example, min 10 and max 20 give a middle of 15 and a length of 10.
            get { return (_min+_max)/2.0; }
        }

        public double Length
        {
            get { return _max - _min; }
        }

        /// <summary>
        /// Determines whether a val is in the specified range, exclusive.
        /// </summary>
        /// <param name="val">The val.</param>
        /// <returns>
        /// 	<c>true</c> if the specified val is in range; otherwise, <c>false</c>.
        /// </returns>
        public bool IsInRange(double val)
        {
            // Both bounds are exclusive, so 10 is not inside 10 to 20. Compare, by contrast,
            // returns 0 at either bound.
            return (val > _min && val < _max);
        }

        /// <summary>
        /// Returns whether there is an overlap between two ranges.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns></returns>
        public bool DoesRangeOverlap(Range other)
        {
            // A null range is treated as unbounded, so it overlaps every range.
            if (other == null)
                return true;
            // Ranges that only touch at their ends count as overlapping: 10 to 20 overlaps 20 to
            // 30.
            return !(_min > other._max || _max < other._min); 
        }

        public Range GetShiftedRange(double shift)
        {
            return new Range(_min + shift, _max+shift);
        }

        public int Compare(double val)
        {
            // Returns -1 below the range, 1 above it, and 0 inside it including both bounds.
            if (val < _min)
                return -1; 
            if (val > _max)
                return 1; 
            return 0; 
        }
    }
}
