using System;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// A range of doubles from Low to High (also used as an x, y pair by the label builders).
    /// </summary>
    [Serializable]
    public class DoubleRange
    {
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

        public override string ToString()
        {
            return Low + " - " + High;
        }
    }
}
