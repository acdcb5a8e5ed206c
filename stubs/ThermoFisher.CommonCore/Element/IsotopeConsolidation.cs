// Stand-in for the instrument vendor's data SDK (element and isotope-simulation types), written from
// the callers in ThermoFisher.CommonCore.Element; not the vendor's code.
namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>
    /// How isotope labels in a candidate formula ([13]C and the like) are treated before its
    /// pattern is simulated: kept as given, or folded back into the plain element.
    /// </summary>
    public enum IsotopeConsolidation
    {
        IsotopeDeconvolution,
        ConsolidateIsotopes
    }
}
