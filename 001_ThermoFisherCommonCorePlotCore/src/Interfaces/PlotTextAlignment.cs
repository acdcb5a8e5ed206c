namespace ThermoFisher.CommonCore.PlotCore.Interfaces
{
    /// <summary>
    /// Horizontal placement of text against its anchor point.
    /// </summary>
    public enum PlotTextAlignment
    {
        Left,
        Right,
        Center,
        Justify
    }
}
