namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// The points of an x, y trace, filled from an XYPoint array.
    /// </summary>
    public class XYTraceData : SortedPointData<XYPoint>
    {
        public XYTraceData()
            : base(p => p.X, p => p.Y)
        {
        }
    }
}
