using System;
using System.Collections.Generic;
using ThermoFisher.CommonCore.MassSpecPlot;
using ThermoFisher.CommonCore.PlotCore.Interfaces;

namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Draws the points of a trace joined point to point, in the pens of the bio peaks where
    /// there are some, optionally with a circle at each point, and lets the labeler find the
    /// apexes on the way.
    /// </summary>
    public class ConnectedLinePlotter
    {
        private readonly IXYData _data;
        private readonly IPlotRender _render;
        private readonly BufferedLine _line;
        private readonly bool _useAmplifier;
        private readonly Amplify _amplifier;
        private readonly double _startIntensity;
        private readonly double _dataToPixel;
        private readonly double _intensityToPixel;
        private readonly PeakColorTable _colors;
        private readonly ConnetedLineLabeler _labeler;

        public ConnectedLinePlotter(IXYData data, IPlotRender render, BufferedLine line, bool useAmplifier, Amplify amplifier, double startIntensity,
            double dataToPixel, double intensityToPixel, PeakColorTable colors, ConnetedLineLabeler labeler)
        {
            _data = data;
            _render = render;
            _line = line;
            _useAmplifier = useAmplifier;
            _amplifier = amplifier;
            _startIntensity = startIntensity;
            _dataToPixel = dataToPixel;
            _intensityToPixel = intensityToPixel;
            _colors = colors;
            _labeler = labeler;
        }

        public PlotRectangle RectangleRegion { get; set; }

        /// <summary>
        /// The X range shown; X maps to pixels from its Low.
        /// </summary>
        public DoubleRange XRange { get; set; }

        public bool ShowSymbols { get; set; }

        public int SymbolDiameter { get; set; }

        /// <summary>
        /// Draws the points first to end - 1 (of count points); regularPen is the pen of points
        /// outside the bio peaks.
        /// </summary>
        public void PlotConnectedLines(int count, int first, ref PlotPen regularPen, int end, bool smooth)
        {
            var symbols = ShowSymbols ? new List<PlotPoint>() : null;
            IPlotPen current = null;
            var hasLast = false;
            var last = default(PlotPoint);
            for (var i = Math.Max(0, first); i < end && i < count; i++)
            {
                var x = _data.X(i);
                var y = _useAmplifier ? _data.Y(i) * _amplifier.Factor(x) : _data.Y(i);
                var point = new PlotPoint((int)((x - XRange.Low) * _dataToPixel) + RectangleRegion.Left, (int)((y - _startIntensity) * _intensityToPixel) + RectangleRegion.Bottom);
                var pen = _colors?.PenAt(x) ?? regularPen;
                if (!ReferenceEquals(pen, current) && current != null)
                {
                    // a new pen starts a new line, from the last point so the line stays joined
                    _line.Flush(_render, current, smooth);
                    if (hasLast)
                    {
                        _line.Add(last);
                    }
                }

                current = pen;
                _line.Add(point);
                last = point;
                hasLast = true;
                symbols?.Add(point);
                if (x >= XRange.Low && x <= XRange.High)
                {
                    _labeler?.Consider(i, (int)point.X, (int)point.Y);
                }
            }

            if (current != null)
            {
                _line.Flush(_render, current, smooth);
            }

            if (symbols != null && symbols.Count != 0)
            {
                var radius = Math.Max(1, SymbolDiameter) / 2.0;
                using (var pen = _render.CreatePen(regularPen))
                {
                    foreach (var point in symbols)
                    {
                        _render.DrawEllipse(regularPen.Brush, pen, point, radius, radius);
                    }
                }
            }
        }
    }
}
