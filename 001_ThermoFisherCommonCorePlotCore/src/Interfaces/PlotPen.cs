/*
 * A plain pen made from a brush or a colour and a width, implementing IPlotPen for the renderers.
 */
namespace ThermoFisher.CommonCore.PlotCore.Interfaces
{
    /// <summary>
    /// A plain pen.
    /// </summary>
    public class PlotPen : IPlotPen
    {
        public PlotPen(PlotBrush brush, double width)
        {
            Brush = brush;
            Width = width;
        }

        /// <summary>
        /// The colour is wrapped in a new PlotSolidColorBrush.
        /// </summary>
        public PlotPen(PlotColor color, double width) : this(new PlotSolidColorBrush(color), width)
        {
        }

        public PlotBrush Brush { get; set; }

        public double Width { get; set; }

        /// <summary>
        /// Neither constructor sets DashStyle, so it stays null, which IPlotPen takes as solid.
        /// </summary>
        public PlotDashStyle DashStyle { get; set; }
    }
}
