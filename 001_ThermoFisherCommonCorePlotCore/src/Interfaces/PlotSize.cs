using System;

namespace ThermoFisher.CommonCore.PlotCore.Interfaces
{
    /// <summary>
    /// A size in pixels.
    /// </summary>
    [Serializable]
    public struct PlotSize
    {
        public PlotSize(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }

        public double Height { get; set; }

        /// <summary>
        /// The size with both sides rounded to whole pixels.
        /// </summary>
        public PlotSize Round()
        {
            return new PlotSize(Math.Round(Width), Math.Round(Height));
        }
    }
}
