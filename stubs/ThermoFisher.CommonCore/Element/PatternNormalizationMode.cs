// Stand-in for the instrument vendor's data SDK (element and isotope-simulation types), written from
// the callers in ThermoFisher.CommonCore.Element; not the vendor's code.
namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>
    /// Which intensity a theoretical isotope pattern is scaled to before it is compared with the
    /// measured one: the simulated base peak, or the measured peaks that matched.
    /// </summary>
    public enum PatternNormalizationMode
    {
        Simulated,
        Measured
    }
}
