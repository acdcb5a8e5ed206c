namespace ThermoFisher.CommonCore.PlotCore.Interfaces
{
    /// <summary>
    /// Gives the pen of each point of a trace, for traces whose peaks have their own colours.
    /// </summary>
    public interface IPeakPen
    {
        /// <summary>
        /// The pen of the point at index (null: the trace's own pen).
        /// </summary>
        IPlotPen PenForPoint(int index);
    }
}
