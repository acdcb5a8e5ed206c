using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// The centroids whose values label the peaks of one trace.
    /// </summary>
    internal class TraceLabels
    {
        public int TraceId { get; set; }

        public ICentroidStreamAccess Peaks { get; set; }
    }
}
