namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// A box on the plot in device pixels (Top above Bottom), such as the area taken by a label.
    /// </summary>
    public interface IBox
    {
        int Left { get; }

        int Right { get; }

        int Top { get; }

        int Bottom { get; }
    }
}
