using System.Collections.Generic;
using ThermoFisher.CommonCore.PlotCore.Interfaces;

namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Collects vertical lines (sticks) by pen and draws each pen's lines in one call, recording
    /// them in the trace's height profile (Collision).
    /// </summary>
    public class BufferedLineEx
    {
        private readonly IPlotRender _render;
        private readonly Collision _collision;
        private readonly List<KeyValuePair<IPlotPen, List<PlotLine>>> _lines = new List<KeyValuePair<IPlotPen, List<PlotLine>>>();

        public BufferedLineEx(IPlotRender render, Collision collision)
        {
            _render = render;
            _collision = collision;
        }

        /// <summary>
        /// The surface the lines are drawn on.
        /// </summary>
        public IPlotRender Render => _render;

        /// <summary>
        /// Adds the stick at x from y1 to y2.
        /// </summary>
        public void AddLine(IPlotPen pen, int x, int y1, int y2)
        {
            _collision?.TraceHeight(x, System.Math.Min(y1, y2), x, System.Math.Min(y1, y2));
            foreach (var entry in _lines)
            {
                if (ReferenceEquals(entry.Key, pen))
                {
                    entry.Value.Add(new PlotLine(x, y1, x, y2));
                    return;
                }
            }

            _lines.Add(new KeyValuePair<IPlotPen, List<PlotLine>>(pen, new List<PlotLine> { new PlotLine(x, y1, x, y2) }));
        }

        /// <summary>
        /// Draws the collected sticks.
        /// </summary>
        public void Flush()
        {
            foreach (var entry in _lines)
            {
                _render.DrawLines(entry.Key, entry.Value.ToArray());
            }

            _lines.Clear();
        }
    }
}
