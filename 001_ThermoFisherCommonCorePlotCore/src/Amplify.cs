using System.Collections.Generic;

namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Zoomed-in X ranges of a trace: inside a range each Y is drawn multiplied by its factor.
    /// Factor is asked in increasing X during a draw, which BeginPlot starts.
    /// </summary>
    public class Amplify
    {
        private readonly List<double[]> _ranges = new List<double[]>();
        private int _current;

        /// <summary>
        /// Adds a range start to end (in X order with the earlier ones) drawn factor times higher.
        /// </summary>
        public void AddRange(double start, double end, double factor)
        {
            _ranges.Add(new[] { start, end, factor });
        }

        /// <summary>
        /// True when there is at least one range.
        /// </summary>
        public bool Filled()
        {
            return _ranges.Count != 0;
        }

        /// <summary>
        /// Starts a walk from the lowest X.
        /// </summary>
        public void BeginPlot()
        {
            _current = 0;
        }

        /// <summary>
        /// The factor at x (1 outside every range).
        /// </summary>
        public double Factor(double x)
        {
            while (_current < _ranges.Count && _ranges[_current][1] < x)
            {
                _current++;
            }

            if (_current < _ranges.Count && _ranges[_current][0] <= x)
            {
                return _ranges[_current][2];
            }

            // a walk that stepped past x (X not increasing) looks through all ranges
            foreach (var range in _ranges)
            {
                if (range[0] <= x && x <= range[1])
                {
                    return range[2];
                }
            }

            return 1.0;
        }
    }
}
