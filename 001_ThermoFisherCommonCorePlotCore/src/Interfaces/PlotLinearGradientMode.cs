namespace ThermoFisher.CommonCore.PlotCore.Interfaces
{
    /// <summary>
    /// Direction of a gradient fill.
    /// </summary>
    public enum PlotLinearGradientMode
    {
        None,
        Horizontal,
        Vertical,
        Diagonal
    }
}
