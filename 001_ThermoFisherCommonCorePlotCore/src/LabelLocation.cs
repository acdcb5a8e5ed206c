namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Where a bar trace writes the value of each bar: not at all, inside the bar
    /// (XyTraceBase.BarValueInBarBrush) or above it (XyTraceBase.BarValueAboveBarBrush).
    /// </summary>
    public enum LabelLocation
    {
        None,
        InBar,
        AboveBar
    }
}
