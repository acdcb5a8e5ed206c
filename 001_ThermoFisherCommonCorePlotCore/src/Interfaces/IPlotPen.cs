namespace ThermoFisher.CommonCore.PlotCore.Interfaces
{
    /// <summary>
    /// How a line is stroked: brush, width in pixels, dash style (null: solid).
    /// </summary>
    public interface IPlotPen
    {
        PlotBrush Brush { get; }

        double Width { get; }

        PlotDashStyle DashStyle { get; }
    }
}
