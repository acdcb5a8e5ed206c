/*
 * Builds one trace per scan from that scan's peaks and adds each trace to the base graph. It then
 * draws every trace as sticks when all scans read are centroid, and as joined points otherwise.
 * SetScans clears the old traces first, so each call replaces what the plot shows.
 * SetExtraLabelSettings only stores three fields; Draw reads them after the base drawing to add a
 * dashed marker line or corner text. The copy constructor, which Clone uses, carries those three
 * fields over.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// A plot of mass spectra: one trace of intensity over m/z per scan (sticks for centroid
    /// scans, joined points for profile scans), with an optional extra mass label.
    /// </summary>
    public class SpectrumPlot : XYGraphBase
    {
        /// <summary>
        /// Read by Draw: 0 shows no extra label, 1 draws a dashed line at the mass, and any other
        /// value writes the mass at the top right.
        /// </summary>
        private int _extraLabelPosition;
        private double _extraLabelMass;
        private bool _labelExtraMass;

        public SpectrumPlot()
        {
            SetAxesLabels("m/z", "Intensity", "Relative Abundance", null, null);
        }

        public SpectrumPlot(SpectrumPlot plotToCopy)
            : base(plotToCopy)
        {
            // With a null source the extra label keeps its defaults (position 0, flag false), so
            // it stays off.
            if (plotToCopy != null)
            {
                _extraLabelPosition = plotToCopy._extraLabelPosition;
                _extraLabelMass = plotToCopy._extraLabelMass;
                _labelExtraMass = plotToCopy._labelExtraMass;
            }
        }

        /// <summary>
        /// Replaces the traces with the first numberOfScans scans, each read over its first
        /// segments segments, with trace ids from firstTraceId on. titles and colors may be null
        /// (no titles, the plot's trace colours).
        /// </summary>
        public void SetScans(GraphicsScan[] scans, int numberOfScans, int segments, bool percentYScale, int firstTraceId, string[] titles, Color[] colors)
        {
            // Traces are cleared before the null check, so passing null scans empties the plot and
            // leaves the style unchanged.
            ClearTraceList();
            if (scans == null)
            {
                return;
            }

            // Starts true and is ANDed with each non-null scan, so one profile scan switches the
            // whole plot to point-to-point. A non-null but empty array leaves it true, which gives
            // Stick.
            bool centroid = true;
            // Trace id, title and colour all use the scan index i rather than a count of traces
            // added, so a skipped null scan leaves a gap in the trace ids.
            for (int i = 0; i < numberOfScans && i < scans.Length; i++)
            {
                GraphicsScan scan = scans[i];
                if (scan == null)
                {
                    continue;
                }

                centroid = centroid && scan.IsCentroid;
                int count = 0;
                // Clamps the segments read to between 1 and the scan's own count. For example,
                // asking for 3 segments of a 2-segment scan reads 2, and asking for 0 still reads
                // segment 0.
                int segmentsRead = Math.Max(1, Math.Min(segments, scan.Segments));
                for (int segment = 0; segment < segmentsRead; segment++)
                {
                    // The first pass only totals the readings, so the array can be sized exactly
                    // before the second pass copies the readings in segment order.
                    count += scan.GetNumberOfReadings(segment);
                }

                PeaksPoint[] points = new PeaksPoint[count];
                int next = 0;
                for (int segment = 0; segment < segmentsRead; segment++)
                {
                    PeaksPointArray readings = scan.GetReadings(segment);
                    // The count is asked for again here, and it must match the first pass, or next
                    // would run past the end of the points array.
                    for (int r = 0; r < scan.GetNumberOfReadings(segment); r++)
                    {
                        points[next++] = readings[r];
                    }
                }

                PeaksPointArray data = new PeaksPointArray();
                data.PointsArray(points);
                XYTrace trace = new XYTrace
                {
                    TraceId = firstTraceId + i,
                    PercentYScale = percentYScale,
                    Title = titles != null && i < titles.Length ? titles[i] : null
                };
                trace.SetPeaks(data);
                AddXYTrace(trace);
                // Pads TraceColors with black up to index i, so the slot exists before it is
                // assigned. Scans with no entry in colors leave their slot as it was.
                if (colors != null && i < colors.Length)
                {
                    while (TraceColors.Count <= i)
                    {
                        TraceColors.Add(Color.Black);
                    }

                    TraceColors[i] = colors[i];
                }
            }

            // Set only after every scan has been read, because a single profile scan anywhere in
            // the set changes the style.
            XYPlotStyle = centroid ? Style.Stick : Style.PointToPoint;
        }

        /// <summary>
        /// Sets the extra mass label: position 1 marks the mass on the m/z axis, position 2
        /// writes it in the top right corner, 0 shows none; nothing is shown unless label.
        /// </summary>
        public void SetExtraLabelSettings(int position, double mass, bool label)
        {
            // Only stores the settings; they take effect on the next Draw.
            _extraLabelPosition = position;
            _extraLabelMass = mass;
            _labelExtraMass = label;
        }

        public override void Draw(Graphics graphics)
        {
            base.Draw(graphics);
            // The base plot is always drawn; the extra label needs the flag set, a nonzero
            // position and a graphics object.
            if (!_labelExtraMass || _extraLabelPosition == 0 || graphics == null)
            {
                return;
            }

            Rectangle area = PlotRectangle;
            Font font = GraphFont ?? SystemFonts.DefaultFont;
            // Two decimals in the current culture, so 524.2649 gives "524.26".
            string text = _extraLabelMass.ToString("0.00", CultureInfo.CurrentCulture);
            using (Brush brush = new SolidBrush(Color.DarkBlue))
            {
                if (_extraLabelPosition == 1)
                {
                    // Skips the marker when the x range is empty or inverted, or when the mass
                    // lies outside the visible range.
                    if (XAxisDataEnd <= XAxisDataStart || _extraLabelMass < XAxisDataStart || _extraLabelMass > XAxisDataEnd)
                    {
                        return;
                    }

                    // Linear map from m/z to pixels. With a range of 100 to 500, mass 200, area
                    // left 50 and width 400, x = 50 + 0.25 × 400 = 150.
                    float x = (float)(area.Left + ((_extraLabelMass - XAxisDataStart) / (XAxisDataEnd - XAxisDataStart) * area.Width));
                    using (Pen pen = new Pen(Color.DarkBlue) { DashStyle = DashStyle.Dash })
                    {
                        graphics.DrawLine(pen, x, area.Top, x, area.Bottom);
                    }

                    // The text sits 2 pixels right of the line, at the top of the plot area.
                    graphics.DrawString(text, font, brush, x + 2, area.Top);
                }
                else
                {
                    // Measures the text so that its right edge lines up with the right edge of the
                    // plot area.
                    SizeF size = graphics.MeasureString(text, font);
                    graphics.DrawString(text, font, brush, area.Right - size.Width, area.Top);
                }
            }
        }

        public override object Clone()
        {
            return new SpectrumPlot(this);
        }
    }
}
