// Stand-in for the instrument vendor's data SDK (element and isotope-simulation types), written from
// the callers in ThermoFisher.CommonCore.Element; not the vendor's code.
namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>
    /// An element and how often it may occur in a candidate formula. NominalMass 0 means the
    /// element's most abundant isotope. With IsRelative the limits are mass percentages.
    /// </summary>
    public interface IElementQuantities
    {
        string Mnemonic { get; }

        int NominalMass { get; }

        double MinOccurrence { get; }

        double MaxOccurrence { get; }

        bool IsRelative { get; }
    }
}
