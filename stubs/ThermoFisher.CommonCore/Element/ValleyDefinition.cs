// Stand-in for the instrument vendor's data SDK (element and isotope-simulation types), written from
// the callers in ThermoFisher.CommonCore.Element; not the vendor's code.
namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>
    /// Where two neighbouring simulated peaks are said to be resolved: Peak_Detect and Par use
    /// the half-height point, ValleyIndexOf10Percent a 10% valley.
    /// </summary>
    public enum ValleyDefinition
    {
        Peak_Detect,
        Par,
        ValleyIndexOf10Percent
    }
}
