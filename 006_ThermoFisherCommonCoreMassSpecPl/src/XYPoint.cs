using System;
using System.Collections.Generic;
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// One x, y data point. A value type, so arrays of it can be filled element by element.
    /// </summary>
    [Serializable]
    public struct XYPoint
    {
        public XYPoint(double x, double y)
            : this()
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }
}
