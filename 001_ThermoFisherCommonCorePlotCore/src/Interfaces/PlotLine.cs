using System;

namespace ThermoFisher.CommonCore.PlotCore.Interfaces
{
    /// <summary>
    /// A line segment from From to To.
    /// </summary>
    [Serializable]
    public struct PlotLine
    {
        public PlotLine(double x1, double y1, double x2, double y2)
        {
            From = new PlotPoint(x1, y1);
            To = new PlotPoint(x2, y2);
        }

        public PlotPoint From { get; set; }

        public PlotPoint To { get; set; }
    }
}
