using System;
using ThermoFisher.CommonCore.PlotCore.Interfaces;

namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Base of the things drawn in a rectangle of the plot (axes, labels, traces):
    /// RectangleRegion is the area they own.
    /// </summary>
    public class DrawnRectangle
    {
        public PlotRectangle RectangleRegion { get; set; }

        /// <summary>
        /// Draws the thing on the surface; a bare rectangle draws nothing.
        /// </summary>
        public virtual void Draw(IPlotRender render)
        {
        }

        /// <summary>
        /// The rectangle with the given edges.
        /// </summary>
        public static PlotRectangle CreateRectangle(int left, int top, int right, int bottom)
        {
            return new PlotRectangle(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// Pen width for a line of thickness pixels on this surface (at least 1).
        /// </summary>
        public static double GetPenWidth(IPlotRender render, double thickness = 1.0)
        {
            return Math.Max(1.0, thickness);
        }
    }
}
