namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// What a trace scales its height to: the largest value in all its data, in the displayed
    /// X range, or in the alternate range given to SetRange.
    /// </summary>
    public enum BaseMode
    {
        LargestData,
        LargestDisplayed,
        LargestAltRange
    }
}
