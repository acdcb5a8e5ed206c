using System;
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot.PointStyleProperties
{
    /// <summary>
    /// The size of a map point: the whole cell, or, with enhanced size, an ellipse in the cell
    /// that grows with the intensity (a quarter of the cell at the bottom of the scale, all of
    /// it at the top).
    /// </summary>
    public static class PointSizing
    {
        public static RectangleF PointBounds(RectangleF cell, double fraction, bool enhanceSize)
        {
            if (!enhanceSize)
            {
                return cell;
            }

            double scale = 0.25 + (0.75 * Math.Max(0.0, Math.Min(1.0, fraction)));
            float width = Math.Max(1f, (float)(cell.Width * scale));
            float height = Math.Max(1f, (float)(cell.Height * scale));
            return new RectangleF(cell.X + ((cell.Width - width) / 2), cell.Y + ((cell.Height - height) / 2), width, height);
        }
    }
}
