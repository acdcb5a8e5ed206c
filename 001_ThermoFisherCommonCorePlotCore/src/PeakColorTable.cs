using ThermoFisher.CommonCore.PlotCore.Interfaces;

namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// The pens of the bio peaks of a trace: a point inside a peak whose colour was assigned is
    /// drawn with a pen of that colour.
    /// </summary>
    public class PeakColorTable
    {
        private readonly bool[] _assigned;
        private readonly PlotColor[] _colors;
        private readonly BioPeak[] _peaks;
        private readonly PlotPen _pen;

        public PeakColorTable(bool[] assigned, PlotColor[] colors, BioPeak[] peaks, int width, PlotPen pen)
        {
            _assigned = assigned;
            _colors = colors;
            _peaks = peaks;
            _pen = pen;
            Width = width;
        }

        /// <summary>
        /// The pen width of the peak colours, as a multiple of the trace pen width in tenths (10: the same width).
        /// </summary>
        public int Width { get; }

        /// <summary>
        /// True when there are peaks to colour.
        /// </summary>
        public bool IsInitialized => _peaks != null && _peaks.Length != 0 && _colors != null;

        /// <summary>
        /// The pen at x: that of the first peak holding x whose colour was assigned, else null.
        /// </summary>
        public IPlotPen PenAt(double x)
        {
            if (!IsInitialized)
            {
                return null;
            }

            foreach (var peak in _peaks)
            {
                var type = peak.IonType;
                if (x >= peak.Start && x <= peak.End && type >= 0 && type < _colors.Length && (_assigned == null || (type < _assigned.Length && _assigned[type])))
                {
                    return new PlotPen(_colors[type], (_pen?.Width ?? 1.0) * Width / 10.0) { DashStyle = _pen?.DashStyle ?? default(PlotDashStyle) };
                }
            }

            return null;
        }
    }
}
