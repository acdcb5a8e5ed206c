/*
 * A mutable pair of double pixel coordinates, used for lines, path points and figure starts.
 */
using System;

namespace ThermoFisher.CommonCore.PlotCore.Interfaces
{
    /// <summary>
    /// A point in pixels.
    /// </summary>
    [Serializable]
    public struct PlotPoint
    {
        public PlotPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public override string ToString()
        {
            // Gives text such as "(1.5, 2)", with the numbers formatted in the current culture.
            return "(" + X + ", " + Y + ")";
        }
    }
}
