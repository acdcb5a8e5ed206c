namespace ThermoFisher.CommonCore.PlotCore.Interfaces
{
    /// <summary>
    /// Fills with one colour.
    /// </summary>
    public class PlotSolidColorBrush : PlotBrush
    {
        public PlotSolidColorBrush(PlotColor color)
        {
            Color = color;
        }

        public PlotColor Color { get; set; }
    }
}
