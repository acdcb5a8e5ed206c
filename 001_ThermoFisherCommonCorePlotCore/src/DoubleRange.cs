using System;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// A range of doubles from Low to High (also used as an x, y pair by the label builders).
    /// </summary>
    [Serializable]
    public class DoubleRange
    {
        public DoubleRange()
        {
        }

        public DoubleRange(double low, double high)
        {
            Low = low;
            High = high;
        }

        public double Low { get; set; }

        public double High { get; set; }

        public double Length => High - Low;

        /// <summary>
        /// False when the range is too narrow to show: its length is below a millionth of its
        /// larger end (or zero).
        /// </summary>
        public bool IsSignificant => Math.Abs(Length) > 1e-6 * Math.Max(Math.Abs(Low), Math.Abs(High)) && Length != 0;

        /// <summary>
        /// Moves the range by percentage of its length, down (toLowerRange) or up, kept inside
        /// limits without changing its length (as far as the limits allow).
        /// </summary>
        public void Pan(double percentage, bool toLowerRange, DoubleRange limits)
        {
            double shift = Length * percentage / 100.0;
            Pan(toLowerRange ? -shift : shift, limits);
        }

        /// <summary>
        /// Moves the range by offset, stopped at the limits: a range that would pass a limit is
        /// placed against it with its length kept (or cut to the limits when it is longer).
        /// </summary>
        public void Pan(double offset, DoubleRange limits)
        {
            double length = Length;
            double low = Low + offset;
            double high = High + offset;
            if (limits != null)
            {
                if (low < limits.Low)
                {
                    low = limits.Low;
                    high = Math.Min(limits.High, low + length);
                }
                else if (high > limits.High)
                {
                    high = limits.High;
                    low = Math.Max(limits.Low, high - length);
                }
            }

            Low = low;
            High = high;
        }

        public override string ToString()
        {
            return Low + " - " + High;
        }
    }
}
