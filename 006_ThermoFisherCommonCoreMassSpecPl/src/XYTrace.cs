/*
 * Draws one x, y trace into its plot rectangle with GDI+, and supplies the y maxima that the base
 * class's scaling reads. SetRange fixes the x window and clears the range-dependent cached maxima.
 * SetPeaks swaps the data and clears every cached maximum. Draw builds pixel scalers from the
 * range and the scaling info. It draws the markers, then the data, then the markers again inside a
 * clip, and finally draws the title and the annotations outside that clip. The amplifier, when
 * present and filled, scales each y value by a factor taken at its x.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// An x, y trace drawn with GDI+ in its plot rectangle: the points inside the x range either
    /// joined point to point or as sticks from the baseline, then its markers and annotations.
    /// </summary>
    internal class XYTrace : TraceBase
    {
        /// <summary>
        /// False only when both alternate bounds are zero; in that case the alternate-range base
        /// mode falls back to the display range.
        /// </summary>
        private bool _alternateRangeSet;
        private double _alternateRangeStart;
        private double _alternateRangeEnd;

        /// <summary>
        /// The defaults give a black, solid, point-to-point line whose x values are masses; each
        /// can be changed through its property.
        /// </summary>
        public XYTrace()
        {
            TraceColor = Color.Black;
            Thickness = 1;
            TraceDashStyle = DashStyle.Solid;
            PlotStyle = XYGraphBase.Style.PointToPoint;
            XValueType = CursorRegion.CursorInputType.CursorMass;
        }

        public override CursorRegion.CursorInputType TraceXValueType()
        {
            return XValueType;
        }

        public IXYData XYData { get; set; }

        public Color TraceColor { get; set; }

        public int Thickness { get; set; }

        public DashStyle TraceDashStyle { get; set; }

        public XYGraphBase.Style PlotStyle { get; set; }

        public bool SmoothConnectedLines { get; set; }

        /// <summary>What the x values are (mass, time...), for the cursor.</summary>
        public CursorRegion.CursorInputType XValueType { get; set; }

        /// <summary>Title written at the top right of the trace.</summary>
        public string Title { get; set; }

        /// <summary>Markers drawn with this trace (shared with its plot's marker list).</summary>
        public GraphicMarkerList XYTraceMarker
        {
            get { return TraceMarker; }
            set { TraceMarker = value; }
        }

        public double StartRange { get; private set; }

        public double EndRange { get; private set; }

        /// <summary>
        /// Unlike setting XYData directly, this clears all cached maxima, so the next
        /// MaximumYdataValue call recomputes them from the new data.
        /// </summary>
        public void SetPeaks(IXYData data)
        {
            XYData = data;
            InvalidateNormalization();
        }

        public override void SetRange(double startRange, double endRange, double altRangeStart, double altRangeEnd)
        {
            // The pair (0, 0) means that no alternate range is set.
            _alternateRangeSet = !(altRangeStart == 0.0 && altRangeEnd == 0.0);
            _alternateRangeStart = altRangeStart;
            _alternateRangeEnd = altRangeEnd;
            StartRange = startRange;
            // The end is raised to the start when it is lower, so SetRange(500, 400, ...) gives
            // the empty range 500..500. GetScalers then returns false and nothing is drawn.
            EndRange = Math.Max(startRange, endRange);
            // The full-data maximum does not depend on the range, so its cache is kept.
            NormalizeToDisplayRangeValid = false;
            NormalizeToAltRangeValid = false;
        }

        /// <summary>
        /// Each base mode keeps its own cached maximum until a range or data change clears it. Null
        /// or empty data gives 0 without touching any cache.
        /// </summary>
        internal override double MaximumYdataValue()
        {
            IXYData data = XYData;
            if (data == null || data.Length == 0)
            {
                return 0;
            }

            switch (BaseModeForTrace)
            {
                case BaseMode.LargestData:
                    if (!NormalizeFullValid)
                    {
                        NormalizeFullDataValue = data.GetMaximumY();
                        NormalizeFullValid = true;
                    }

                    return NormalizeFullDataValue;
                case BaseMode.LargestAltRange:
                    if (!NormalizeToAltRangeValid)
                    {
                        NormalizeToAltRangeDataValue = _alternateRangeSet
                            ? data.GetMaximumYOverXRange(_alternateRangeStart, _alternateRangeEnd)
                            : data.GetMaximumYOverXRange(StartRange, EndRange);
                        NormalizeToAltRangeValid = true;
                    }

                    return NormalizeToAltRangeDataValue;
                // Every mode other than LargestData and LargestAltRange normalizes to the maximum
                // inside the displayed x range.
                default:
                    if (!NormalizeToDisplayRangeValid)
                    {
                        NormalizeToDisplayRangeDataValue = data.GetMaximumYOverXRange(StartRange, EndRange);
                        NormalizeToDisplayRangeValid = true;
                    }

                    return NormalizeToDisplayRangeDataValue;
            }
        }

        protected override double MinimumYdataValue()
        {
            return XYData == null ? 0 : XYData.GetMinimumY();
        }

        public override double TraceMinimumXdata()
        {
            // The first point's x is taken as the minimum, so this relies on the data being in
            // ascending x order.
            return XYData == null || XYData.Length == 0 ? 0 : XYData.X(0);
        }

        public override double TraceMaximumXdata()
        {
            return XYData == null || XYData.Length == 0 ? 0 : XYData.X(XYData.Length - 1);
        }

        /// <summary>
        /// The scalers of this trace's x and y for its current range and scaling, or false when
        /// there is nothing to scale (an empty range or rectangle).
        /// </summary>
        protected bool GetScalers(out DataScaler xScaler, out DataScaler yScaler)
        {
            ScalingInfo info = GetScalingMode();
            Rectangle r = RectangleRegion;
            double xRange = EndRange - StartRange;
            double yRange = info.IntensityRange;
            // Pixels per x unit. For example, a range of 400..900 on a 500-pixel-wide rectangle
            // gives a factor of 1, so x = 650 maps to r.Left + 250. An empty range gives a factor
            // of 0.
            xScaler = new DataScaler { DataLow = StartRange, DataHigh = EndRange, LowDataPixel = r.Left, ScaleFactor = xRange > 0 ? r.Width / xRange : 0 };
            // The factor is negative because screen y grows downward: ScaleFrom sits on r.Bottom,
            // and larger intensities rise toward r.Top.
            yScaler = new DataScaler { DataLow = info.ScaleFrom, DataHigh = info.ScaleTo, LowDataPixel = r.Bottom, ScaleFactor = yRange > 0 ? -r.Height / yRange : 0 };
            return xRange > 0 && yRange > 0 && r.Width > 0 && r.Height > 0;
        }

        public override void Draw(Graphics graphics)
        {
            DataScaler xScaler, yScaler;
            if (graphics == null || !GetScalers(out xScaler, out yScaler))
            {
                return;
            }

            Rectangle r = RectangleRegion;
            // Saving and restoring the state keeps the clip below off the title, the annotations
            // and the caller's later drawing.
            GraphicsState state = graphics.Save();
            // The clip extends one pixel above, below and to the right of the plot, so lines lying
            // on those edges are not cut in half.
            graphics.SetClip(new Rectangle(r.Left, r.Top - 1, r.Width + 1, r.Height + 2));
            // The marker list is drawn before the data with true and after it with false, so each
            // pass is layered under or over the trace respectively.
            if (TraceMarker != null)
            {
                TraceMarker.Draw(graphics, true, xScaler, yScaler, Amplifier, TraceNumber);
            }

            DrawData(graphics, xScaler, yScaler);
            if (TraceMarker != null)
            {
                TraceMarker.Draw(graphics, false, xScaler, yScaler, Amplifier, TraceNumber);
            }

            graphics.Restore(state);
            if (!string.IsNullOrEmpty(Title) && DrawFont != null)
            {
                // A fully transparent trace colour skips the data in DrawData, but the title still
                // shows, in black.
                using (Brush brush = new SolidBrush(TraceColor.A == 0 ? Color.Black : TraceColor))
                using (StringFormat format = new StringFormat { Alignment = StringAlignment.Far })
                {
                    graphics.DrawString(Title, DrawFont, brush, new RectangleF(r.Left, r.Top, r.Width, DrawFont.GetHeight(graphics) + 2), format);
                }
            }

            foreach (TextLabel annotation in AnnotationList)
            {
                // Annotations are positioned with the same scale factors as the data, so they line
                // up with the points they label.
                annotation.Convert(yScaler.ScaleFactor, yScaler.DataLow, r.Bottom, xScaler.ScaleFactor, StartRange, r.Left, Amplifier);
                // An empty label rectangle means that the annotations are laid out in the plot
                // rectangle itself.
                annotation.RectangleRegion = LabelRectangleRegion.IsEmpty ? r : LabelRectangleRegion;
                // An annotation's own font is kept; only a missing one is filled from the trace's
                // font.
                if (annotation.DrawFont == null)
                {
                    annotation.DrawFont = DrawFont;
                }

                annotation.Draw(graphics);
            }
        }

        /// <summary>
        /// Draws the points inside the x range (with one point either side, so joined lines run
        /// to the edges) as a polyline or as sticks from the y = 0 line (or the plot bottom).
        /// </summary>
        protected virtual void DrawData(Graphics graphics, DataScaler xScaler, DataScaler yScaler)
        {
            IXYData data = XYData;
            if (data == null || data.Length == 0 || TraceColor.A == 0)
            {
                return;
            }

            // Both indexes are clamped to valid positions. If the range falls where the data gives
            // last below first, nothing is drawn.
            int first = Math.Max(0, data.FindPoint(StartRange) - 1);
            int last = Math.Min(data.Length - 1, data.FindPoint(EndRange));
            if (last < first)
            {
                return;
            }

            if (Amplifier != null && Amplifier.Filled())
            {
                // BeginPlot runs once per draw, before any amplifier factors are read for the
                // points.
                Amplifier.BeginPlot();
            }

            using (Pen pen = new Pen(TraceColor, GetPenWidth(graphics, Thickness)))
            {
                pen.DashStyle = TraceDashStyle;
                if (PlotStyle == XYGraphBase.Style.Stick)
                {
                    // This is the pixel of y = 0, held inside the rectangle. For example, with a y
                    // scale of 100..1000 the zero line falls below the bottom, so the sticks start
                    // at RectangleRegion.Bottom.
                    int baseline = Math.Min(RectangleRegion.Bottom, Math.Max(RectangleRegion.Top, ToPixel(yScaler, 0)));
                    for (int i = first; i <= last; i++)
                    {
                        int x = ToPixel(xScaler, Amplified(data.X(i), 0));
                        int y = ToPixel(yScaler, Amplified(data.X(i), data.Y(i)));
                        graphics.DrawLine(pen, x, baseline, x, y);
                    }

                    return;
                }

                List<PointF> points = new List<PointF>(last - first + 1);
                for (int i = first; i <= last; i++)
                {
                    points.Add(new PointF(ToPixel(xScaler, data.X(i)), ToPixel(yScaler, Amplified(data.X(i), data.Y(i)))));
                }

                // DrawLines needs at least two points, so a lone point is drawn as a stick down to
                // the zero line's pixel.
                if (points.Count == 1)
                {
                    graphics.DrawLine(pen, points[0].X, points[0].Y, points[0].X, ToPixel(yScaler, 0));
                }
                else if (SmoothConnectedLines && points.Count > 2)
                {
                    // A tension of 0.3 rounds the corners only slightly, keeping the curve close
                    // to the straight segments.
                    graphics.DrawCurve(pen, points.ToArray(), 0.3f);
                }
                else
                {
                    graphics.DrawLines(pen, points.ToArray());
                }
            }
        }

        private double Amplified(double x, double y)
        {
            // A null or unfilled amplifier leaves y unchanged.
            return Amplifier != null && Amplifier.Filled() ? y * Amplifier.Factor(x) : y;
        }

        /// <summary>
        /// Pixel of a value, held to a range a little wider than the plot so GDI+ never sees huge
        /// coordinates (the drawing is clipped to the plot).
        /// </summary>
        protected static int ToPixel(DataScaler scaler, double value)
        {
            // This is the linear map from data to pixel: the low data value lands on LowDataPixel,
            // and each unit moves ScaleFactor pixels.
            double pixel = scaler.LowDataPixel + (value - scaler.DataLow) * scaler.ScaleFactor;
            // Clamping before the cast keeps far off-scale values in int range. For example, a
            // pixel of 3e9 becomes 100000, which the clip then hides.
            return (int)Math.Round(Math.Max(-100000, Math.Min(100000, pixel)));
        }
    }
}
