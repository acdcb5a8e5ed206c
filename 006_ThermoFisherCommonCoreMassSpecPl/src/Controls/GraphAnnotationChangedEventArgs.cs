/*
 * Carries one user-marked annotation region to event handlers: its two pixel corners, the matching
 * x and y data ranges, the trace id and the raising control.
 */
using System;
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// Raised when the user marked a region for an annotation: pixels and data ranges.
    /// </summary>
    public class GraphAnnotationChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Values are stored as given, with no checking or reordering of the start and end points.
        /// </summary>
        public GraphAnnotationChangedEventArgs(Point start, Point end, DoubleRange rangeX, DoubleRange rangeY, int traceId, ControlIdentification id)
        {
            Start = start;
            End = end;
            RangeX = rangeX;
            RangeY = rangeY;
            TraceId = traceId;
            Id = id;
        }

        public Point Start { get; private set; }

        public Point End { get; private set; }

        public DoubleRange RangeX { get; private set; }

        public DoubleRange RangeY { get; private set; }

        public int TraceId { get; private set; }

        public ControlIdentification Id { get; private set; }
    }
}
