namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// A label on a trace: the data position and intensity it belongs to.
    /// </summary>
    public interface ILabel
    {
        double Position { get; }

        double Intensity { get; }
    }
}
