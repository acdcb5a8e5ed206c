/*
 * Turns a run of points into one stick per pixel column. Points are read in index order from first
 * and mapped to pixels, and consecutive points that land on the same pixel column collapse to the
 * tallest of them. Each finished column is drawn at once and kept, so that a second pass can
 * compare each column's tallest point with the neighbouring columns and offer local maxima to the
 * label table. The data, graphics, ranges, pixel factors and rectangle must all be set before
 * PlotAllLines is called.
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
    /// Draws a trace as sticks: one vertical line per pixel column, from the baseline to the
    /// tallest point in the column, recording the heights for label placement and each apex that
    /// stands above its neighbours (and the minimum label intensity) as a label candidate.
    /// </summary>
    internal class VerticalLinePlotter
    {
        public IXYData Data { get; set; }

        public int EndPeakIndex { get; set; }

        public Graphics Graphics { get; set; }

        public Collision Collision { get; set; }

        public bool UseAmplifier { get; set; }

        public Amplify Amplifier { get; set; }

        public double StartRange { get; set; }

        public double EndRange { get; set; }

        public double StartIntensity { get; set; }

        public double DataToPixel { get; set; }

        /// <summary>Pixels per unit of intensity (negative: pixels grow downwards).</summary>
        public double IntensityToPixel { get; set; }

        public IPeakPen PeakPen { get; set; }

        public double MinimumLabelIntensity { get; set; }

        public Rectangle RectangleRegion { get; set; }

        /// <summary>
        /// Draws the sticks from first on and returns how many label candidates went into
        /// labelTable (from labelCount on). baseline is the pixel row of zero intensity.
        /// </summary>
        public int PlotAllLines(IPeakFlagger flagger, SizeF bigO, int first, bool fromBelowZero, bool labelPeaks, int baseline,
            Pen regularPen, TextLabel annotation, int labelCount, ApexLabelCandidate[] labelTable)
        {
            ApexLabelTable candidates = new ApexLabelTable(labelTable, Data);
            // EndPeakIndex is exclusive, and clamping it to Data.Length keeps an index past the
            // end of the data from being read.
            int last = Math.Min(EndPeakIndex, Data.Length) - 1;
            // int.MinValue matches no real pixel, so the first point always opens a column; a
            // tallest of -1 means no column is open yet.
            int column = int.MinValue;
            int tallest = -1;
            int tallestY = 0;
            var columns = new List<KeyValuePair<int, int>>();
            for (int i = first; i <= last; i++)
            {
                double x = Data.X(i);
                // Stopping at the first x beyond EndRange relies on the data being in ascending x.
                if (x > EndRange)
                {
                    break;
                }

                // The cast truncates: with StartRange 100, DataToPixel 2 and Left 10, an x of
                // 103.4 gives 6.8, so pixel 16.
                int pixelX = (int)((x - StartRange) * DataToPixel) + RectangleRegion.Left;
                double intensity = Data.Y(i) * (UseAmplifier ? Amplifier.Factor(x) : 1.0);
                // With a negative IntensityToPixel a larger intensity gives a smaller row:
                // StartIntensity 0, factor -0.5, Bottom 300 and intensity 100 give row 250. The
                // clamp keeps off-scale values on the rectangle's top or bottom edge.
                int pixelY = (int)((intensity - StartIntensity) * IntensityToPixel) + RectangleRegion.Bottom;
                pixelY = Math.Max(RectangleRegion.Top, Math.Min(RectangleRegion.Bottom, pixelY));
                if (pixelX != column)
                {
                    if (tallest >= 0)
                    {
                        DrawColumn(column, tallest, tallestY, baseline, regularPen);
                        columns.Add(new KeyValuePair<int, int>(tallest, tallestY));
                    }

                    column = pixelX;
                    tallest = i;
                    tallestY = pixelY;
                }
                else if (pixelY < tallestY)
                {
                    // A smaller row is a taller point; on a tie the earlier point keeps the
                    // column.
                    tallest = i;
                    tallestY = pixelY;
                }
            }

            // The last open column is never closed inside the loop, so it is drawn here.
            if (tallest >= 0)
            {
                DrawColumn(column, tallest, tallestY, baseline, regularPen);
                columns.Add(new KeyValuePair<int, int>(tallest, tallestY));
            }

            if (labelPeaks && labelTable != null)
            {
                for (int c = 0; c < columns.Count; c++)
                {
                    // The peak test uses the raw y, not the amplified value, and columns outside
                    // the rectangle still count as neighbours.
                    double y = Data.Y(columns[c].Key);
                    // The test is strictly below on the left but at most equal on the right. For
                    // column heights 5, 8, 8, 3 only the first 8 becomes a candidate, so a flat
                    // top is labelled once.
                    bool left = c == 0 || Data.Y(columns[c - 1].Key) < y;
                    bool right = c == columns.Count - 1 || Data.Y(columns[c + 1].Key) <= y;
                    if (left && right && y >= MinimumLabelIntensity && y > 0)
                    {
                        int px = (int)((Data.X(columns[c].Key) - StartRange) * DataToPixel) + RectangleRegion.Left;
                        candidates.AddCandidate(columns[c].Key, px, columns[c].Value);
                    }
                }
            }

            return candidates.Count;
        }

        private void DrawColumn(int x, int index, int top, int baseline, Pen regularPen)
        {
            // Columns outside the rectangle are not drawn, though PlotAllLines still keeps them
            // for the label pass.
            if (x < RectangleRegion.Left || x > RectangleRegion.Right)
            {
                return;
            }

            // A pen per point index lets single peaks take their own colour; a null pen from
            // PeakPen falls back to regularPen.
            Pen pen = PeakPen != null ? PeakPen.PenFor(index) : regularPen;
            Graphics.DrawLine(pen ?? regularPen, x, baseline, x, top);
            if (Collision != null)
            {
                Collision.TraceHeight(new Point(x, baseline), new Point(x, top));
            }
        }
    }
}
