using System;

namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Finds the apexes of a connected line as it is drawn (the maxima, or the minima of an
    /// all-negative trace) and hands those large enough to the label support.
    /// </summary>
    public class ConnetedLineLabeler
    {
        private readonly bool _label;
        private readonly IConnectedPlotAutoLabelSupport _support;
        private readonly double _minimumIntensity;
        private readonly IXYData _data;

        public ConnetedLineLabeler(bool label, IConnectedPlotAutoLabelSupport support, double minimumIntensity, int tableLength, IXYData data)
        {
            _label = label && support != null && tableLength > 0;
            _support = support;
            _minimumIntensity = Math.Abs(minimumIntensity);
            _data = data;
        }

        /// <summary>
        /// When set, minima are labelled instead of maxima.
        /// </summary>
        public bool AllDataNegative { get; set; }

        /// <summary>
        /// The number of candidates held.
        /// </summary>
        public int LabelsPlotted { get; set; }

        /// <summary>
        /// Looks at the point at index, drawn at pixel x, y.
        /// </summary>
        public void Consider(int index, int x, int y)
        {
            if (!_label)
            {
                return;
            }

            var value = _data.Y(index);
            var previous = index > 0 ? _data.Y(index - 1) : double.NegativeInfinity * (AllDataNegative ? -1 : 1);
            var next = index < _data.Length - 1 ? _data.Y(index + 1) : double.NegativeInfinity * (AllDataNegative ? -1 : 1);
            var isApex = AllDataNegative ? value <= previous && value < next : value >= previous && value > next;
            if (isApex && Math.Abs(value) >= _minimumIntensity)
            {
                LabelsPlotted = _support.AddCandidate(LabelsPlotted, index, _data.X(index), x, y, Math.Abs(value));
            }
        }
    }
}
