using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Base of everything drawn in a rectangle of a plot (axes, labels, traces, the graph):
    /// RectangleRegion is the area it owns, DrawFont its text font.
    /// </summary>
    public class DrawnRectangle
    {
        /// <summary>The device area, in pixels, the item draws in.</summary>
        public virtual Rectangle RectangleRegion { get; set; }

        public Font DrawFont { get; set; }

        /// <summary>Whether the item's background is painted with a gradient (see TiledGraph).</summary>
        public bool BackgroundGradientFill { get; set; }

        public virtual void Draw(Graphics graphics)
        {
        }

        /// <summary>
        /// Paints the rectangle white, wiping what was drawn there.
        /// </summary>
        public virtual void Erase(Graphics graphics)
        {
            if (graphics == null)
            {
                return;
            }

            using (Brush brush = new SolidBrush(Color.White))
            {
                graphics.FillRectangle(brush, RectangleRegion);
            }
        }

        /// <summary>
        /// Pen width for a line of thickness pixels on this surface: thickness 0 is the thinnest
        /// line (1); on a printer (not pixel units) the width follows the device resolution so
        /// that a line keeps the look it has on a 100 dpi screen.
        /// </summary>
        public static float GetPenWidth(Graphics graphics, double thickness = 1)
        {
            float width = (float)Math.Max(1.0, thickness);
            if (graphics != null && graphics.PageUnit != GraphicsUnit.Pixel && graphics.PageUnit != GraphicsUnit.Display)
            {
                width = width * 100f / Math.Max(1f, graphics.DpiX);
            }

            return width;
        }
    }
}
