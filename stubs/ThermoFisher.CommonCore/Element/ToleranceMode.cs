// Stand-in for the instrument vendor's data SDK (element and isotope-simulation types), written from
// the callers in ThermoFisher.CommonCore.Element; not the vendor's code.
namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>
    /// Unit of a mass tolerance. Millimass is another name for Mmu and PartPerMillion for Ppm.
    /// </summary>
    public enum ToleranceMode
    {
        Amu = 0,
        Mmu = 1,
        Millimass = 1,
        Ppm = 2,
        PartPerMillion = 2
    }
}
