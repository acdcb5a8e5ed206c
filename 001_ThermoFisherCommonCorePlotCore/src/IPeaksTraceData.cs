namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// The data of a peaks trace: XY data whose points are PeaksPoints.
    /// </summary>
    public interface IPeaksTraceData : IXYData
    {
        PeaksPoint this[int index] { get; }
    }
}
