using System;
using System.Collections.Generic;
using ThermoFisher.CommonCore.PlotCore.Interfaces;

namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// The graphic markers of a trace.
    /// </summary>
    public class GraphicMarkerList
    {
        private readonly List<GraphicMarker> _markers = new List<GraphicMarker>();

        public IList<GraphicMarker> MarkerList => _markers;

        /// <summary>
        /// The largest marker height for the trace (0 when none).
        /// </summary>
        public double GetMaximumY(int traceId)
        {
            return GetMaximumYOverXRange(traceId, double.MinValue, double.MaxValue);
        }

        /// <summary>
        /// The largest height of the trace's markers that reach into start to end (0 when none).
        /// </summary>
        public double GetMaximumYOverXRange(int traceId, double start, double end)
        {
            var highest = 0.0;
            foreach (var marker in _markers)
            {
                if ((marker.TraceId < 0 || marker.TraceId == traceId) && Math.Max(marker.StartPosition, marker.EndPosition) >= start && Math.Min(marker.StartPosition, marker.EndPosition) <= end)
                {
                    highest = Math.Max(highest, marker.Height);
                }
            }

            return highest;
        }

        /// <summary>
        /// Draws the markers of the trace that go behind it (behindPlot) or in front of it, each
        /// as a frame over its range; their areas are added to rendered.
        /// </summary>
        public void Draw(IPlotRender render, bool behindPlot, DataScaler xscaler, DataScaler yscaler, Amplify amplifier, List<PlotRectangle> rendered, int traceNumber)
        {
            var useAmplifier = amplifier != null && amplifier.Filled();
            if (useAmplifier)
            {
                amplifier.BeginPlot();
            }

            foreach (var marker in _markers)
            {
                if (marker.Behind != behindPlot || (marker.TraceMarkerDrawnOn >= 0 && marker.TraceMarkerDrawnOn != traceNumber))
                {
                    continue;
                }

                var start = Math.Max(xscaler.DataLow, Math.Min(marker.StartPosition, marker.EndPosition));
                var end = Math.Min(xscaler.DataHigh, Math.Max(marker.StartPosition, marker.EndPosition));
                if (end < start)
                {
                    continue;
                }

                var left = (int)(xscaler.LowDataPixel + (start - xscaler.DataLow) * xscaler.ScaleFactor);
                var right = (int)(xscaler.LowDataPixel + (end - xscaler.DataLow) * xscaler.ScaleFactor);
                var bottom = yscaler.LowDataPixel;
                int top;
                if (marker.Height > 0)
                {
                    var height = useAmplifier ? marker.Height * amplifier.Factor(start) : marker.Height;
                    top = (int)(yscaler.LowDataPixel + (Math.Min(height, yscaler.DataHigh) - yscaler.DataLow) * yscaler.ScaleFactor);
                }
                else
                {
                    top = (int)(yscaler.LowDataPixel + (yscaler.DataHigh - yscaler.DataLow) * yscaler.ScaleFactor);
                }

                var area = new PlotRectangle(left, Math.Min(top, bottom), Math.Max(1, right - left), Math.Abs(bottom - top));
                render.DrawRectangle(null, new PlotPen(marker.Color, 1), area);
                rendered?.Add(area);
            }
        }
    }
}
