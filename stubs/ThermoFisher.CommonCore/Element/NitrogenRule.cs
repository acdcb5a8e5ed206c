// Stand-in for the instrument vendor's data SDK (element and isotope-simulation types), written from
// the callers in ThermoFisher.CommonCore.Element; not the vendor's code.
namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>
    /// Whether candidate formulas must be even-electron ions (OddEvenElectronRule), may also be
    /// radicals (OddEvenElectronRuleWithRadicals), or are not filtered (Off).
    /// </summary>
    public enum NitrogenRule
    {
        Off,
        OddEvenElectronRule,
        OddEvenElectronRuleWithRadicals
    }
}
