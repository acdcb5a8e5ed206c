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
        /// The colour of a cell: from white through blue, green and yellow to red as the fraction
        /// rises (or grey levels from white to black for Monochrome).
        /// </summary>
        public static Color CellColor(double fraction, MapStyleEnums.Style style)
        {
            fraction = Math.Max(0.0, Math.Min(1.0, fraction));
            if (style == MapStyleEnums.Style.Monochrome)
            {
                int grey = (int)(255 * (1.0 - fraction));
                return Color.FromArgb(grey, grey, grey);
            }

            double step = fraction * 4;
            int part = Math.Min(3, (int)step);
            int ramp = (int)(255 * (step - part));
            switch (part)
            {
                case 0:
                    return Color.FromArgb(255 - ramp, 255 - ramp, 255);
                case 1:
                    return Color.FromArgb(0, ramp, 255 - ramp);
                case 2:
                    return Color.FromArgb(ramp, 255, 0);
                default:
                    return Color.FromArgb(255, 255 - ramp, 0);
            }
        }

        /// <summary>
        /// Draws the mass axis left of the area in place of the intensity axis: the band masses
        /// (band 0 centred on lowMass) at a round step, with the axis name at the top.
        /// </summary>
        public void DrawMassAxis(Graphics graphics, Rectangle area, Rectangle margin, double lowMass, double bandwidth, int bands, string name, Font font, Color background)
        {
            if (bands <= 0 || bandwidth <= 0 || area.Height <= 0 || font == null)
            {
                return;
            }

            using (Brush clear = new SolidBrush(background))
            {
                graphics.FillRectangle(clear, margin);
            }

            double bandHeight = area.Height / (double)bands;
            double step = bandwidth;
            double[] factors = { 1, 2, 5 };
            for (int i = 1; i < 30 && (step / bandwidth) * bandHeight < 2.0 * font.Height; i++)
            {
                step = factors[i % 3] * Math.Pow(10, i / 3) * bandwidth;
            }

            using (Pen pen = new Pen(Color.Black))
            using (Brush text = new SolidBrush(Color.Black))
            using (StringFormat format = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center })
            {
                graphics.DrawLine(pen, area.Left - 1, area.Top, area.Left - 1, area.Bottom);
                double first = Math.Ceiling(lowMass / step) * step;
                for (double mass = first; mass <= lowMass + (bands - 1) * bandwidth + 1e-9; mass += step)
                {
                    float y = (float)(area.Bottom - (((mass - lowMass) / bandwidth) + 0.5) * bandHeight);
                    graphics.DrawLine(pen, area.Left - 5, y, area.Left - 1, y);
                    graphics.DrawString(mass.ToString("0.##"), font, text, new RectangleF(margin.Left, y - font.Height, area.Left - 6 - margin.Left, 2 * font.Height), format);
                }

                graphics.DrawString(name ?? string.Empty, font, text, new RectangleF(margin.Left, margin.Top, area.Left - 6 - margin.Left, font.Height + 2), format);
            }
        }
    }
}
