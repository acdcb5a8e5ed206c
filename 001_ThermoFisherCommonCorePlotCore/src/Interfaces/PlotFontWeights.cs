namespace ThermoFisher.CommonCore.PlotCore.Interfaces
{
    /// <summary>
    /// Font weights in the usual 100..900 scale; heavier than Medium is drawn bold.
    /// </summary>
    public enum PlotFontWeights
    {
        Thin = 100,
        Light = 300,
        Normal = 400,
        Medium = 500,
        SemiBold = 600,
        Bold = 700,
        Black = 900
    }
}
