namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// What the last draw of a trace found out, for the plot around it.
    /// </summary>
    public class TraceDrawDetails
    {
        /// <summary>
        /// True when the last draw labelled the minima of an all-negative trace.
        /// </summary>
        public bool HasOnlyNegativeGoingPeakLabels { get; set; }
    }
}
