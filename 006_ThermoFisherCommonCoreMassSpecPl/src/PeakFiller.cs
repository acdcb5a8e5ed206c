/*
 * Paints the fills of filled markers onto one trace. A filler is built for one drawing pass with
 * the graphics, the plot's pixel region and the visible data and intensity ranges. FillPeaks
 * screens each marker, and Fill builds a polygon for it. The polygon runs from the plot edge,
 * along the data points in the marker's span, and back to the edge. XPixel and YPixel map data
 * values into the region, and YPixel applies the amplifier first when it is in use.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Fills the area under a trace for the filled markers drawn on it: between the marker's
    /// start and end positions, from the baseline up to the trace (FillUp) or from the trace up
    /// to the top of the plot (FillDown), in the marker's fill colour.
    /// </summary>
    internal class PeakFiller
    {
        private readonly Graphics _graphics;
        private readonly Amplify _amplifier;
        private readonly Rectangle _region;
        private readonly IXYData _data;
        private readonly double _startRange;
        private readonly double _endRange;
        private readonly double _startIntensity;
        private readonly double _endIntensity;
        private readonly int _traceNumber;

        /// <summary>
        /// The start and end ranges describe the visible window that is stretched across region;
        /// traceNumber is matched against each marker's TraceMarkerDrawnOn.
        /// </summary>
        public PeakFiller(Graphics graphics, Amplify amplifier, Rectangle region, Collision collision, IXYData data, double startRange, double endRange,
            double startIntensity, double endIntensity, int traceNumber)
        {
            _graphics = graphics;
            _amplifier = amplifier;
            _region = region;
            _data = data;
            _startRange = startRange;
            _endRange = endRange;
            _startIntensity = startIntensity;
            _endIntensity = endIntensity;
            _traceNumber = traceNumber;
        }

        public void FillPeaks(ReadOnlyCollection<GraphicMarkerBase> markers)
        {
            // XPixel and YPixel divide by these spans, so an empty or reversed x range or a flat
            // intensity range would give infinite pixels; nothing is drawn then.
            if (_data == null || _endRange <= _startRange || _endIntensity == _startIntensity)
            {
                return;
            }

            foreach (GraphicMarkerBase marker in markers)
            {
                GraphicMarker graphic = marker as GraphicMarker;
                // A negative TraceMarkerDrawnOn lets the marker fill on any trace; a fully
                // transparent fill colour would paint nothing and is skipped.
                if (graphic == null || !graphic.Fill || graphic.FillColor.A == 0 || (graphic.TraceMarkerDrawnOn >= 0 && graphic.TraceMarkerDrawnOn != _traceNumber))
                {
                    continue;
                }

                Fill(graphic);
            }
        }

        private void Fill(GraphicMarker marker)
        {
            // Marker ends may come in either order and are clipped to the visible range: a marker
            // 12..8 on range 10..20 gives start 10, end 12.
            double start = Math.Max(_startRange, Math.Min(marker.StartPosition, marker.EndPosition));
            double end = Math.Min(_endRange, Math.Max(marker.StartPosition, marker.EndPosition));
            if (end <= start)
            {
                return;
            }

            // FillUp closes the polygon at the bottom of the region, any other direction at its
            // top.
            int edge = marker.FillDirection == GraphicMarker.FillDirectionType.FillUp ? _region.Bottom : _region.Top;
            List<PointF> points = new List<PointF> { new PointF(XPixel(start), edge) };
            // Data points are added from the index FindPoint returns for start up to the last x
            // not past end.
            for (int i = _data.FindPoint(start); i < _data.Length && _data.X(i) <= end; i++)
            {
                points.Add(new PointF(XPixel(_data.X(i)), YPixel(_data.X(i), _data.Y(i))));
            }

            points.Add(new PointF(XPixel(end), edge));
            // With no data point inside the span only the two edge points remain, which is no
            // polygon.
            if (points.Count < 3)
            {
                return;
            }

            using (Brush brush = new SolidBrush(marker.FillColor))
            {
                _graphics.FillPolygon(brush, points.ToArray());
            }
        }

        private float XPixel(double x)
        {
            // Example: range 10..20, region Left 100, Width 200, x 15 gives 100 + 5 * 200 / 10 =
            // 200.
            return (float)(_region.Left + (x - _startRange) * _region.Width / (_endRange - _startRange));
        }

        private float YPixel(double x, double y)
        {
            // When the amplifier is filled, the intensity is multiplied by its factor at x before
            // mapping.
            if (_amplifier != null && _amplifier.Filled())
            {
                _amplifier.BeginPlot();
                y *= _amplifier.Factor(x);
            }

            // Intensity grows upwards from the bottom and is clamped into the region: with
            // intensities 0..100, Bottom 300, Height 200, y 50 gives 200, and y 150 gives 0,
            // clamped to Top 100.
            double pixel = _region.Bottom - (y - _startIntensity) * _region.Height / (_endIntensity - _startIntensity);
            return (float)Math.Max(_region.Top, Math.Min(_region.Bottom, pixel));
        }
    }
}
