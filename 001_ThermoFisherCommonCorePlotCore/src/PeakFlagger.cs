using ThermoFisher.CommonCore.PlotCore.Interfaces;

namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// The pens of a stick trace, made from its colour, width and dash style.
    /// </summary>
    public class PeakFlagger : IPeakFlagger
    {
        public PeakFlagger(PlotColor regular, double width, PlotDashStyle dashStyle)
        {
            RegularPen = new PlotPen(regular, width) { DashStyle = dashStyle };
        }

        public PlotPen RegularPen { get; }
    }
}
