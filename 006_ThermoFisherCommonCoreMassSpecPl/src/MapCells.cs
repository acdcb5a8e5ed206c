using System;
using System.Drawing;
using ThermoFisher.CommonCore.MassSpecPlot.PointStyleProperties;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Paints a map as coloured cells: one column per scan, one row per mass band, the colour
    /// taken from the intensity as a fraction of the top of the scale.
    /// </summary>
    internal class MapCells
    {
        /// <summary>The first and last columns reach the plot edges (else they end at their scan).</summary>
        public bool FillEdges { get; set; }

        /// <summary>Points are ellipses that grow with intensity (else whole cells).</summary>
        public bool EnhanceSize { get; set; }

        /// <summary>
        /// Draws the cells of data[band][scan] in the area. x is the scan's x value mapped from
        /// xStart..xEnd; band 0 is at the bottom. Cells at or below zero are left empty.
        /// </summary>
        public void Draw(Graphics graphics, Rectangle area, float[][] data, int firstBand, int bands, double[] x,
            int scans, double xStart, double xEnd, double top, MapStyleEnums.Style style)
        {
            if (data == null || x == null || bands <= 0 || scans <= 0 || xEnd <= xStart || top <= 0 || area.Width <= 0 || area.Height <= 0)
            {
                return;
            }

            double bandHeight = area.Height / (double)bands;
            double pixelsPerX = area.Width / (xEnd - xStart);
            for (int scan = 0; scan < scans && scan < x.Length; scan++)
            {
                // A column spans half way to each neighbour scan.
                double left = scan > 0 ? (x[scan - 1] + x[scan]) / 2 : (FillEdges ? xStart : x[scan]);
                double right = scan < scans - 1 && scan < x.Length - 1 ? (x[scan] + x[scan + 1]) / 2 : (FillEdges ? xEnd : x[scan]);
                if (right < xStart || left > xEnd)
                {
                    continue;
                }

                float pixelLeft = (float)(area.Left + (Math.Max(left, xStart) - xStart) * pixelsPerX);
                float pixelRight = (float)(area.Left + (Math.Min(right, xEnd) - xStart) * pixelsPerX);
                float width = Math.Max(1f, pixelRight - pixelLeft);
                for (int band = 0; band < bands; band++)
                {
                    int row = firstBand + band;
                    if (row < 0 || row >= data.Length || scan >= data[row].Length || data[row][scan] <= 0)
                    {
                        continue;
                    }

                    double fraction = Math.Min(1.0, data[row][scan] / top);
                    float bottom = (float)(area.Bottom - band * bandHeight);
                    using (Brush brush = new SolidBrush(CellColor(fraction, style)))
                    {
                        RectangleF cell = new RectangleF(pixelLeft, (float)(bottom - bandHeight), width, (float)Math.Max(1.0, bandHeight));
                        RectangleF point = PointSizing.PointBounds(cell, fraction, EnhanceSize);
                        if (EnhanceSize)
                        {
                            graphics.FillEllipse(brush, point);
                        }
                        else
                        {
                            graphics.FillRectangle(brush, point);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The colour of a cell: blue, cyan, green, yellow to red as the fraction rises (or dark
        /// grey levels for Monochrome).
        /// </summary>
        public static Color CellColor(double fraction, MapStyleEnums.Style style)
        {
            fraction = Math.Max(0.0, Math.Min(1.0, fraction));
            if (style == MapStyleEnums.Style.Monochrome)
            {
                int grey = (int)(230 * (1.0 - fraction));
                return Color.FromArgb(grey, grey, grey);
            }

            double step = fraction * 4;
            int part = Math.Min(3, (int)step);
            int ramp = (int)(255 * (step - part));
            switch (part)
            {
                case 0:
                    return Color.FromArgb(0, ramp, 255);
                case 1:
                    return Color.FromArgb(0, 255, 255 - ramp);
                case 2:
                    return Color.FromArgb(ramp, 255, 0);
                default:
                    return Color.FromArgb(255, 255 - ramp, 0);
            }
        }
    }
}
