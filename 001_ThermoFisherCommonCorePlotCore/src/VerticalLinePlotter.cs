using System;
using System.Collections.Generic;
using System.Globalization;
using ThermoFisher.CommonCore.PlotCore.Interfaces;

namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Draws the points of a trace as vertical lines (sticks) or bars from a base line, and
    /// collects the highest point of each slot of the label table as an apex label candidate.
    /// </summary>
    public class VerticalLinePlotter
    {
        public IXYData Data { get; set; }

        /// <summary>
        /// The index after the last point that may be drawn.
        /// </summary>
        public int EndPeakIndex { get; set; }

        public BufferedLineEx LineDraw { get; set; }

        public bool UseAmplifier { get; set; }

        public Amplify Amplifier { get; set; }

        public double StartRange { get; set; }

        public double EndRange { get; set; }

        public double StartIntensity { get; set; }

        public double DataToPixel { get; set; }

        public double IntensityToPixel { get; set; }

        /// <summary>
        /// Pens of single points (null: all points use the trace pen).
        /// </summary>
        public IPeakPen PeakPen { get; set; }

        public PlotFont DrawFont { get; set; }

        /// <summary>
        /// Points smaller than this (in size) get no label.
        /// </summary>
        public double MinimumLabelIntensity { get; set; }

        public PlotRectangle RectangleRegion { get; set; }

        public PlotBrush BarValueAboveBarBrush { get; set; }

        public PlotBrush BarValueInBarBrush { get; set; }

        /// <summary>
        /// Draws a stick for each point from peaksFirstIndex up to EndRange, from the zero line
        /// (zeroBasePos) when plotFromZero or drawVertSpikes, else from the bottom of the plot.
        /// With labelPeaks, fills labelTable from index first with the highest point of each slot
        /// across the plot, and returns the number of candidates it then holds.
        /// </summary>
        public int PlotAllLines(IPeakFlagger flagger, PlotSize bigO, int peaksFirstIndex, bool drawVertSpikes, bool labelPeaks, bool plotFromZero,
            int zeroBasePos, PlotPen peakPen, TextLabel flags, int first, ApexLabelCandidate[] labelTable)
        {
            var region = RectangleRegion;
            var baseY = plotFromZero || drawVertSpikes ? zeroBasePos : region.Bottom;
            var collect = labelPeaks && labelTable != null && first < labelTable.Length;
            var slots = collect ? labelTable.Length - first : 0;
            var filled = collect ? new bool[slots] : null;
            for (var i = peaksFirstIndex; i < EndPeakIndex && i < Data.Length && Data.X(i) <= EndRange; i++)
            {
                var x = Data.X(i);
                var y = UseAmplifier ? Data.Y(i) * Amplifier.Factor(x) : Data.Y(i);
                var px = (int)((x - StartRange) * DataToPixel) + region.Left;
                var py = Clamp((int)((y - StartIntensity) * IntensityToPixel) + region.Bottom, region.Top, region.Bottom);
                var pen = PeakPen?.PenForPoint(i) ?? peakPen ?? flagger.RegularPen;
                LineDraw.AddLine(pen, px, baseY, py);
                if (collect && Math.Abs(Data.Y(i)) >= MinimumLabelIntensity)
                {
                    var slot = first + Math.Min(slots - 1, Math.Max(0, (px - region.Left) * slots / Math.Max(1, region.Width + 1)));
                    var size = Math.Abs(y);
                    if (!filled[slot - first] || size > labelTable[slot].Priority)
                    {
                        filled[slot - first] = true;
                        labelTable[slot] = new ApexLabelCandidate { Priority = size, Position = x, Index = i, X = px, Y = py };
                    }
                }
            }

            LineDraw.Flush();
            if (!collect)
            {
                return first;
            }

            // close up the empty slots
            var count = first;
            for (var slot = first; slot < labelTable.Length; slot++)
            {
                if (filled[slot - first])
                {
                    labelTable[count++] = labelTable[slot];
                }
            }

            return count;
        }

        /// <summary>
        /// Draws a bar (a line barPen.Width wide) for each point from first up to EndRange, from
        /// the zero line, writing its value above or in it as location says; returns the index
        /// after the last point drawn.
        /// </summary>
        public int PlotAllBars(int first, int zeroBasePos, PlotPen barPen, PlotSize bigO, bool labelBarsWithCount, LabelLocation location, PlotRectangle labelRegion, float peakWidth)
        {
            var region = RectangleRegion;
            var i = first;
            for (; i < EndPeakIndex && i < Data.Length && Data.X(i) <= EndRange; i++)
            {
                var x = Data.X(i);
                var y = UseAmplifier ? Data.Y(i) * Amplifier.Factor(x) : Data.Y(i);
                var px = (int)((x - StartRange) * DataToPixel) + region.Left;
                var py = Clamp((int)((y - StartIntensity) * IntensityToPixel) + region.Bottom, region.Top, region.Bottom);
                LineDraw.AddLine(barPen, px, zeroBasePos, py);
                if (location != LabelLocation.None && DrawFont != null && Math.Abs(Data.Y(i)) >= MinimumLabelIntensity)
                {
                    BarValue(px, py, zeroBasePos, Data.Y(i), labelBarsWithCount, location, labelRegion, peakWidth);
                }
            }

            LineDraw.Flush();
            FlushBarValues();
            return i;
        }

        private readonly List<Tuple<string, PlotBrush, double, double>> _barValues = new List<Tuple<string, PlotBrush, double, double>>();

        private IPlotRender Render => LineDraw.Render;

        private void BarValue(int px, int py, int zeroBasePos, double value, bool asCount, LabelLocation location, PlotRectangle labelRegion, float peakWidth)
        {
            var text = asCount ? Math.Round(value).ToString("F0", CultureInfo.CurrentCulture) : value.ToString("G4", CultureInfo.CurrentCulture);
            var size = Render.MeasureStringExact(text, DrawFont);
            var inBar = location == LabelLocation.InBar && size.Width <= peakWidth && Math.Abs(zeroBasePos - py) > size.Height + 2;
            var top = inBar ? py + 1 : py - size.Height - 1;
            if (top < labelRegion.Top)
            {
                return;
            }

            _barValues.Add(Tuple.Create(text, inBar ? BarValueInBarBrush : BarValueAboveBarBrush, px - size.Width / 2, top));
        }

        // values are written after the bars, so that the bars do not cover them
        private void FlushBarValues()
        {
            foreach (var value in _barValues)
            {
                Render.DrawText(value.Item1, DrawFont, value.Item2, value.Item3, value.Item4);
            }

            _barValues.Clear();
        }

        private static int Clamp(int value, int low, int high)
        {
            return Math.Max(low, Math.Min(high, value));
        }
    }
}
