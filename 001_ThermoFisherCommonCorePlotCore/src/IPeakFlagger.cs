using ThermoFisher.CommonCore.PlotCore.Interfaces;

namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// The pens a stick trace draws its peaks with.
    /// </summary>
    public interface IPeakFlagger
    {
        /// <summary>
        /// The pen of a peak with no flag.
        /// </summary>
        PlotPen RegularPen { get; }
    }
}
