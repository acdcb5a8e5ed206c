/*
 * Fills the area between the trace and the plot's bottom edge over the visible part of each
 * selected marker's range. FillPeaks picks the markers, Fill builds a closed polygon from the
 * baseline through the data points and back, and FillColor picks its brush. Pixel mapping is
 * linear over the range and intensity span given at construction.
 */
using System;
using System.Collections.Generic;
using ThermoFisher.CommonCore.PlotCore.Interfaces;

namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Fills the area under the trace over the range of each marker that asks for a fill, in the
    /// marker's fill colour or in a lighter trace colour.
    /// </summary>
    public class PeakFiller
    {
        private readonly IPlotRender _render;
        private readonly Amplify _amplifier;
        private readonly PlotRectangle _region;
        private readonly IXYData _data;
        private readonly double _startRange;
        private readonly double _endRange;
        private readonly double _startIntensity;
        private readonly double _endIntensity;
        private readonly int _traceNumber;
        private readonly bool _fillFromTraceColor;
        private readonly PlotColor _traceColor;
        private readonly ColorBrightnessOptions _brightness;

        public PeakFiller(IPlotRender render, Amplify amplifier, PlotRectangle region, Collision collision, IXYData data, double startRange, double endRange,
            double startIntensity, double endIntensity, int traceNumber, bool fillFromTraceColor, PlotColor traceColor, ColorBrightnessOptions brightness)
        {
            _render = render;
            _amplifier = amplifier;
            _region = region;
            _data = data;
            _startRange = startRange;
            _endRange = endRange;
            _startIntensity = startIntensity;
            _endIntensity = endIntensity;
            _traceNumber = traceNumber;
            _fillFromTraceColor = fillFromTraceColor;
            _traceColor = traceColor;
            _brightness = brightness;
        }

        public void FillPeaks(IList<GraphicMarker> markers)
        {
            // A zero or inverted range, or a zero intensity span, would divide by zero in XPixel
            // or YPixel.
            if (_data == null || _endRange <= _startRange || _endIntensity == _startIntensity)
            {
                return;
            }

            foreach (var marker in markers)
            {
                // A marker with a negative trace number applies to every trace; otherwise only the
                // matching trace fills it.
                if (marker.Fill && (marker.TraceMarkerDrawnOn < 0 || marker.TraceMarkerDrawnOn == _traceNumber))
                {
                    Fill(marker);
                }
            }
        }

        private void Fill(GraphicMarker marker)
        {
            // The marker's ends may come in either order and are clipped to the visible range: a
            // marker from 510 to 490 shown over 500 to 600 fills 500 to 510.
            var start = Math.Max(_startRange, Math.Min(marker.StartPosition, marker.EndPosition));
            var end = Math.Min(_endRange, Math.Max(marker.StartPosition, marker.EndPosition));
            if (end <= start)
            {
                return;
            }

            var useAmplifier = _amplifier != null && _amplifier.Filled();
            if (useAmplifier)
            {
                _amplifier.BeginPlot();
            }

            var points = new List<PlotPoint> { new PlotPoint(XPixel(start), _region.Bottom) };
            var first = _data.FindFirstPeak(start);
            // FindFirstPeak returns -1 when every point lies before start, so the loop then does
            // not run.
            for (var i = first; i >= 0 && i < _data.Length && _data.X(i) <= end; i++)
            {
                var y = useAmplifier ? _data.Y(i) * _amplifier.Factor(_data.X(i)) : _data.Y(i);
                points.Add(new PlotPoint(XPixel(_data.X(i)), YPixel(y)));
            }

            points.Add(new PlotPoint(XPixel(end), _region.Bottom));
            // Only the two baseline points means no data point fell in the range, so there is no
            // area to fill.
            if (points.Count < 3)
            {
                return;
            }

            _render.DrawFastFigure(new PlotSolidColorBrush(FillColor(marker)), (IPlotPen)null, points.ToArray(), points.Count, true, true);
        }

        private PlotColor FillColor(GraphicMarker marker)
        {
            if (!_fillFromTraceColor)
            {
                return marker.FillColor;
            }

            // Lightening moves each channel toward 255 by the clamped fraction: red 100 with
            // Lighten 0.5 gives 100 + 155 × 0.5 = 177.5, cast to 177.
            var lighten = Math.Max(0, Math.Min(1, _brightness.Lighten));
            return PlotColor.FromArgb(
                _brightness.Alpha,
                (byte)(_traceColor.R + (255 - _traceColor.R) * lighten),
                (byte)(_traceColor.G + (255 - _traceColor.G) * lighten),
                (byte)(_traceColor.B + (255 - _traceColor.B) * lighten));
        }

        private double XPixel(double x)
        {
            return _region.Left + (x - _startRange) * _region.Width / (_endRange - _startRange);
        }

        private double YPixel(double y)
        {
            var pixel = _region.Bottom - (y - _startIntensity) * _region.Height / (_endIntensity - _startIntensity);
            // Intensities outside the span are pinned to the plot's top or bottom edge, keeping
            // the polygon inside the region.
            return Math.Max(_region.Top, Math.Min(_region.Bottom, pixel));
        }
    }
}
