namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>How a map shows its bands: coloured cells (Density) or one trace per band (Stacked).</summary>
    public enum MapLayout
    {
        Density,
        Stacked
    }
}
