using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Finds the apexes of a connected-line trace as it is drawn, column by column: a column
    /// whose tallest point is higher than the columns either side (and at least the minimum
    /// intensity) becomes a label candidate at its top pixel.
    /// </summary>
    internal class ConnetedLineLabeller
    {
        private readonly bool _enabled;
        private readonly IConnectedPlotAutoLabelSupport _support;
        private readonly double _minimumIntensity;
        private readonly IXYData _data;
        private int _previousIndex = -1;
        private int _beforePreviousIndex = -1;

        public ConnetedLineLabeller(bool enabled, IConnectedPlotAutoLabelSupport support, double minimumIntensity, int capacity, IXYData data)
        {
            _enabled = enabled && support != null && data != null && capacity > 0;
            _support = support;
            _minimumIntensity = minimumIntensity;
            _data = data;
        }

        /// <summary>The candidates found so far.</summary>
        public int LabelsPlotted
        {
            get { return _support == null ? 0 : _support.Count; }
        }

        /// <summary>
        /// Called after each column is drawn with the data index of its tallest point and the
        /// pixel place (x, y, top y) of the column before it.
        /// </summary>
        public void ConsiderAutomatedLabel(int tallestIndex, int previousX, int previousY, ref int previousApexY)
        {
            if (!_enabled || tallestIndex < 0 || tallestIndex >= _data.Length)
            {
                return;
            }

            if (_previousIndex >= 0)
            {
                double previous = _data.Y(_previousIndex);
                bool risesTo = _beforePreviousIndex < 0 || _data.Y(_beforePreviousIndex) < previous;
                bool fallsFrom = _data.Y(tallestIndex) < previous;
                if (risesTo && fallsFrom && previous >= _minimumIntensity && previous > 0)
                {
                    _support.AddCandidate(_previousIndex, previousX, Math.Min(previousY, previousApexY));
                }
            }

            _beforePreviousIndex = _previousIndex;
            _previousIndex = tallestIndex;
        }
    }
}
