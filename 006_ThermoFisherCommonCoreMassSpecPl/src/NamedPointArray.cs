namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// The named calibration points of a symbol trace, in ascending x.
    /// </summary>
    public class NamedPointArray : SortedPointData<NamedPoint>
    {
        public NamedPointArray()
            : base(p => p.X, p => p.Y)
        {
        }
    }
}
