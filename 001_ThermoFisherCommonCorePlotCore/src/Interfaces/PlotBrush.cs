namespace ThermoFisher.CommonCore.PlotCore.Interfaces
{
    /// <summary>
    /// How an area is filled: PlotSolidColorBrush or PlotLinearGradientBrush.
    /// </summary>
    public abstract class PlotBrush
    {
        public static PlotBrush White => new PlotSolidColorBrush(PlotColor.White);

        public static PlotBrush Black => new PlotSolidColorBrush(PlotColor.Black);

        public static PlotBrush DimGray => new PlotSolidColorBrush(PlotColor.DimGray);
    }
}
