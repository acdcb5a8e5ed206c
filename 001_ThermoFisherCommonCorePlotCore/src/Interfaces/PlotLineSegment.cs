namespace ThermoFisher.CommonCore.PlotCore.Interfaces
{
    /// <summary>
    /// A straight line to PathPoint, or (IsLine false) a move to it without drawing.
    /// </summary>
    public class PlotLineSegment : PlotPathSegment
    {
        public PlotLineSegment(PlotPoint pathPoint, bool isLine = true)
        {
            PathPoint = pathPoint;
            IsLine = isLine;
        }

        public PlotPoint PathPoint { get; set; }

        public bool IsLine { get; set; }

        public override PlotPoint[] GetPoints()
        {
            return new[] { PathPoint };
        }
    }
}
