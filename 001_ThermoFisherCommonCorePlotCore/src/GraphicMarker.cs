using ThermoFisher.CommonCore.PlotCore.Interfaces;

namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// A marked X range of a trace (a peak, a region): drawn as a band from StartPosition to
    /// EndPosition up to Height (the full plot height when Height is 0), and optionally with the
    /// area under the trace filled.
    /// </summary>
    public class GraphicMarker
    {
        public double StartPosition { get; set; }

        public double EndPosition { get; set; }

        /// <summary>
        /// The Y the band reaches (0: the top of the plot).
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// The trace (TraceId) the marker belongs to, for scaling (-1: every trace).
        /// </summary>
        public int TraceId { get; set; } = -1;

        /// <summary>
        /// The trace (TraceNumber) the marker is drawn on (-1: every trace).
        /// </summary>
        public int TraceMarkerDrawnOn { get; set; } = -1;

        public PlotColor Color { get; set; } = PlotColor.DimGray;

        /// <summary>
        /// When set, the marker is drawn before the trace (behind it).
        /// </summary>
        public bool Behind { get; set; }

        /// <summary>
        /// When set, the area under the trace over the marker's range is filled.
        /// </summary>
        public bool Fill { get; set; }

        public PlotColor FillColor { get; set; } = PlotColor.FromArgb(96, 128, 128, 128);
    }
}
