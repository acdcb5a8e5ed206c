// Stand-in for the instrument vendor's data SDK (element and isotope-simulation types), written from
// the callers in ThermoFisher.CommonCore.Element; not the vendor's code.
using System;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>
    /// An element with occurrence limits, together with the isotopes chosen for it (exact mass,
    /// abundance and count of each).
    /// </summary>
    [Serializable]
    public class ElementWithIsotopes : IElementQuantities
    {
        public ElementWithIsotopes()
        {
        }

        public ElementWithIsotopes(IElementQuantities from)
        {
            Mnemonic = from.Mnemonic;
            NominalMass = from.NominalMass;
            MinOccurrence = from.MinOccurrence;
            MaxOccurrence = from.MaxOccurrence;
            IsRelative = from.IsRelative;
        }

        public string Mnemonic { get; set; }

        public int NominalMass { get; set; }

        public double MinOccurrence { get; set; }

        public double MaxOccurrence { get; set; }

        public bool IsRelative { get; set; }

        public double[] ExactMass { get; set; }

        public double[] Abundance { get; set; }

        public int[] Count { get; set; }
    }
}
