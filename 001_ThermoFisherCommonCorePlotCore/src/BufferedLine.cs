using System.Collections.Generic;
using ThermoFisher.CommonCore.PlotCore.Interfaces;

namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Collects the points of a connected line and draws them as one figure, recording the line
    /// in the trace's height profile (Collision) as it goes.
    /// </summary>
    public class BufferedLine
    {
        private readonly Collision _collision;
        private readonly List<PlotPoint> _points = new List<PlotPoint>();

        public BufferedLine(Collision collision)
        {
            _collision = collision;
        }

        /// <summary>
        /// When set, the trace goes down from zero; its height profile is then not recorded, as its
        /// labels go under the minima rather than over the trace.
        /// </summary>
        public bool TraceIsNegative { get; set; }

        public int Count => _points.Count;

        public void Add(PlotPoint point)
        {
            if (_points.Count != 0 && _collision != null && !TraceIsNegative)
            {
                var last = _points[_points.Count - 1];
                _collision.TraceHeight((int)last.X, (int)last.Y, (int)point.X, (int)point.Y);
            }
            else if (_points.Count == 0 && _collision != null && !TraceIsNegative)
            {
                _collision.TraceHeight((int)point.X, (int)point.Y, (int)point.X, (int)point.Y);
            }

            _points.Add(point);
        }

        /// <summary>
        /// Draws the collected points with pen (smoothed when smooth is set) and starts a new line.
        /// </summary>
        public void Flush(IPlotRender render, IPlotPen pen, bool smooth)
        {
            if (_points.Count > 1)
            {
                if (smooth)
                {
                    render.PushSmooth();
                }

                render.DrawFastFigure(null, pen, _points.ToArray(), _points.Count, false);
                if (smooth)
                {
                    render.PopSmooth();
                }
            }

            _points.Clear();
        }
    }
}
