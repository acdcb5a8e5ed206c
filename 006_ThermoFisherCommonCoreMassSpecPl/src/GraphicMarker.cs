/*
 * Draws a rectangle or line marker between two data points and tests mouse hits against it.
 * DrawMarker and HitTest both go through ToPixels, so a hit matches what was drawn for the same
 * scalers. ToPixels turns each intensity into a data value with DataIntensity (a percentage of the
 * y scale, optionally clipped into it). It then multiplies absolute intensities by the amplifier
 * factor at that end's position, maps both ends to pixels and clamps them. A marker bound to one
 * trace through TraceMarkerDrawnOn is ignored on every other trace.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// A marker drawn on a trace between two data points: a rectangle, a line or a line with an
    /// arrow head, outlined and/or filled. Intensities are data values (Absolute) or percentages of
    /// the plot's y scale (Percent).
    /// </summary>
    public class GraphicMarker : GraphicMarkerBase
    {
        public enum Style { Rectangle, Line, SingleArrowLine }

        public enum ScaleType { Absolute, Percent }

        public enum FillDirectionType { FillUp, FillDown }

        /// <summary>
        /// TraceMarkerDrawnOn -1 leaves the marker unbound, since both trace checks filter only on
        /// values of 0 or more. FillColor is not set here, so it stays transparent and no fill is
        /// drawn until one is given.
        /// </summary>
        public GraphicMarker()
        {
            MarkerStyle = Style.Rectangle;
            IntensityScale = ScaleType.Absolute;
            LineColor = Color.Black;
            Outline = true;
            Thickness = 1;
            TraceMarkerDrawnOn = -1;
        }

        public Style MarkerStyle { get; set; }

        public ScaleType IntensityScale { get; set; }

        public FillDirectionType FillDirection { get; set; }

        public bool Outline { get; set; }

        public bool Fill { get; set; }

        public Color LineColor { get; set; }

        public Color FillColor { get; set; }

        public int Thickness { get; set; }

        /// <summary>Drawn before the trace (behind it) rather than after.</summary>
        public bool Behind { get; set; }

        /// <summary>Keeps the marker's intensities inside the plot's y scale.</summary>
        public bool ClipIntensityToTrace { get; set; }

        /// <summary>The data intensity of an intensity value of this marker on the given scale.</summary>
        private double DataIntensity(double value, DataScaler yScaler)
        {
            // Example with Percent: DataLow 0, DataHigh 2000 and a value of 25 give 0 + 0.25*2000
            // = 500. An Absolute value passes through unchanged.
            double y = IntensityScale == ScaleType.Percent ? yScaler.DataLow + value / 100.0 * (yScaler.DataHigh - yScaler.DataLow) : value;
            if (ClipIntensityToTrace)
            {
                // Clips between the smaller and the larger scale end, so it also works when
                // DataLow is above DataHigh. For example, 2500 on a 0 to 2000 scale becomes 2000.
                y = Math.Max(Math.Min(yScaler.DataLow, yScaler.DataHigh), Math.Min(Math.Max(yScaler.DataLow, yScaler.DataHigh), y));
            }

            return y;
        }

        /// <summary>The marker's pixel corners for these scalers.</summary>
        private void ToPixels(DataScaler xScaler, DataScaler yScaler, Amplify amplify, out Point start, out Point end)
        {
            double startIntensity = DataIntensity(StartIntensity, yScaler);
            double endIntensity = DataIntensity(EndIntensity, yScaler);
            // Only absolute markers are amplified; percent markers stay tied to the axes. Each end
            // uses the factor at its own position, so a factor of 10 at StartPosition and 1 at
            // EndPosition scales only the start.
            if (amplify != null && amplify.Filled() && IntensityScale == ScaleType.Absolute)
            {
                amplify.BeginPlot();
                startIntensity *= amplify.Factor(StartPosition);
                amplify.BeginPlot();
                endIntensity *= amplify.Factor(EndPosition);
            }

            start = new Point(Clamp(xScaler.ToPixel(StartPosition)), Clamp(yScaler.ToPixel(startIntensity)));
            end = new Point(Clamp(xScaler.ToPixel(EndPosition)), Clamp(yScaler.ToPixel(endIntensity)));
        }

        private static int Clamp(int pixel)
        {
            // Bounds pixels to ±100000, so markers far outside the visible range still give
            // bounded coordinates for drawing and hit tests.
            return Math.Max(-100000, Math.Min(100000, pixel));
        }

        public override void DrawMarker(Graphics graphics, bool behind, DataScaler xScaler, DataScaler yScaler, Amplify amplify, int traceMarkerDrawnOn)
        {
            // Draws only in the pass that matches Behind, and only on the trace the marker is
            // bound to, if it is bound to one.
            if (graphics == null || behind != Behind || (TraceMarkerDrawnOn >= 0 && TraceMarkerDrawnOn != traceMarkerDrawnOn))
            {
                return;
            }

            Point start, end;
            ToPixels(xScaler, yScaler, amplify, out start, out end);
            using (Pen pen = new Pen(LineColor, DrawnRectangle.GetPenWidth(graphics, Thickness)))
            {
                switch (MarkerStyle)
                {
                    case Style.Rectangle:
                        // The corners are ordered so that the box is valid whichever way the start
                        // and end lie.
                        Rectangle box = Rectangle.FromLTRB(Math.Min(start.X, end.X), Math.Min(start.Y, end.Y), Math.Max(start.X, end.X), Math.Max(start.Y, end.Y));
                        // The fill comes before the outline so that the outline stays visible, and
                        // it is skipped when FillColor is fully transparent.
                        if (Fill && FillColor.A != 0)
                        {
                            using (Brush brush = new SolidBrush(FillColor))
                            {
                                graphics.FillRectangle(brush, box);
                            }
                        }

                        if (Outline)
                        {
                            graphics.DrawRectangle(pen, box);
                        }

                        break;
                    case Style.SingleArrowLine:
                        // The arrow head goes at the end point, filled when Fill is set, and the
                        // cap is disposed once the line is drawn.
                        using (AdjustableArrowCap cap = new AdjustableArrowCap(4, 4, Fill))
                        {
                            pen.CustomEndCap = cap;
                            graphics.DrawLine(pen, start, end);
                        }

                        break;
                    // Covers Style.Line.
                    default:
                        graphics.DrawLine(pen, start, end);
                        break;
                }

                if (SymbolAtMarkerEnds != null)
                {
                    // The end symbols use FillColor, or LineColor when the fill is transparent,
                    // and one is drawn at each end.
                    using (Brush brush = new SolidBrush(FillColor.A == 0 ? LineColor : FillColor))
                    {
                        SymbolAtMarkerEnds.Draw(graphics, pen, brush, start.X, start.Y);
                        SymbolAtMarkerEnds.Draw(graphics, pen, brush, end.X, end.Y);
                    }
                }
            }
        }

        /// <summary>
        /// True when (x, y) is on the marker (inside a rectangle, or within 3 pixels of a line)
        /// as region maps it, for markers on traceId (or on every trace).
        /// </summary>
        public override bool HitTest(Graphics graphics, int x, int y, Amplify amplify, CursorRegion region, int traceId)
        {
            if (region == null || (TraceMarkerDrawnOn >= 0 && TraceMarkerDrawnOn != traceId))
            {
                return false;
            }

            // The cursor region's scalers are used, so the test matches where the marker was drawn
            // in that region.
            DataScaler xScaler = region.XScaler();
            DataScaler yScaler = region.YScaler();
            Point start, end;
            ToPixels(xScaler, yScaler, amplify, out start, out end);
            if (MarkerStyle == Style.Rectangle)
            {
                Rectangle box = Rectangle.FromLTRB(Math.Min(start.X, end.X), Math.Min(start.Y, end.Y), Math.Max(start.X, end.X), Math.Max(start.Y, end.Y));
                // The box grows by 2 px on each side to make rectangles easier to hit.
                box.Inflate(2, 2);
                return box.Contains(x, y);
            }

            double dx = end.X - start.X, dy = end.Y - start.Y;
            double lengthSquared = dx * dx + dy * dy;
            // Projects the point onto the segment, clamps t to 0 to 1 and compares the squared
            // distance with 9 (3 px). Example: a line from (0,0) to (10,0) and the point (5,2)
            // give t = 0.5 and a squared distance of 4, so it is a hit. A zero-length line is
            // treated as its start point.
            double t = lengthSquared == 0 ? 0 : Math.Max(0, Math.Min(1, ((x - start.X) * dx + (y - start.Y) * dy) / lengthSquared));
            double px = start.X + t * dx - x, py = start.Y + t * dy - y;
            return px * px + py * py <= 9;
        }
    }
}
