namespace ThermoFisher.CommonCore.PlotCore.Interfaces
{
    /// <summary>
    /// A piece of a path figure: PlotLineSegment or PlotPolyBezierSegment.
    /// </summary>
    public abstract class PlotPathSegment
    {
        /// <summary>
        /// The points the segment passes through or is shaped by.
        /// </summary>
        public abstract PlotPoint[] GetPoints();
    }
}
