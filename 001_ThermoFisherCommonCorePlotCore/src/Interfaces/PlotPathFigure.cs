/*
 * One connected path from StartPoint through its Segments in order; PlotPathGeometry collects
 * figures and reads their points to find bounds.
 */
using System.Collections.Generic;

namespace ThermoFisher.CommonCore.PlotCore.Interfaces
{
    /// <summary>
    /// A connected run of segments from StartPoint, optionally closed and filled.
    /// </summary>
    public class PlotPathFigure
    {
        /// <summary>
        /// Segments is get-only and set up here, so it is never null; callers add segments to the
        /// list.
        /// </summary>
        public PlotPathFigure()
        {
            Segments = new List<PlotPathSegment>();
        }

        /// <summary>
        /// Chains to the parameterless constructor so that Segments exists.
        /// </summary>
        public PlotPathFigure(PlotPoint startPoint, bool isClosed, bool isFilled) : this()
        {
            StartPoint = startPoint;
            IsClosed = isClosed;
            IsFilled = isFilled;
        }

        public PlotPoint StartPoint { get; set; }

        public List<PlotPathSegment> Segments { get; }

        public bool IsClosed { get; set; }

        public bool IsFilled { get; set; }
    }
}
