/*
 * A path segment shaped by a list of points, which GetPoints returns for bounds checks.
 */
namespace ThermoFisher.CommonCore.PlotCore.Interfaces
{
    /// <summary>
    /// A smooth curve through Points.
    /// </summary>
    public class PlotPolyBezierSegment : PlotPathSegment
    {
        public PlotPolyBezierSegment(PlotPoint[] points)
        {
            // A null argument becomes an empty array.
            Points = points ?? new PlotPoint[0];
        }

        public PlotPoint[] Points { get; set; }

        public override PlotPoint[] GetPoints()
        {
            // Returns the same array the segment holds, so changing its elements changes the
            // segment.
            return Points;
        }
    }
}
