namespace ThermoFisher.CommonCore.PlotCore.Interfaces
{
    /// <summary>
    /// Vertical placement of text against its anchor point.
    /// </summary>
    public enum PlotStringAlignment
    {
        Near,
        Center,
        Far
    }
}
