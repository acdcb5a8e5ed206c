/*
 * Holds a rectangle as a mutable serializable value with fractional X, Y, Width and Height; the
 * constructor stores all four as given, with no check on sign or size.
 */
using System;

namespace ThermoFisher.CommonCore.PlotCore.Interfaces
{
    /// <summary>
    /// A rectangle with fractional pixel coordinates.
    /// </summary>
    [Serializable]
    public struct PlotRectangleExact
    {
        public PlotRectangleExact(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }
    }
}
