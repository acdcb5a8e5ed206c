/*
 * Describes one way to obtain a fragment: a pair of cleavage-site indices, optionally with an ion
 * type, linked to the shared chemical fragment whose formula it reports.
 */
using TopDown.Tools;
using TopDownProteomics.Chemistry;

namespace TopDown.MassSpectrometry
{
    public class TheoreticalNamedFragment
    {
        public TheoreticalNamedFragment(TheoreticalChemicalFragment chemicalFragment)
        {
            TheoreticalChemicalFragment = chemicalFragment;
        }

        public TheoreticalChemicalFragment TheoreticalChemicalFragment { get; }
        public IIonType? IonType { get; set; }
        /// <summary>
        /// Residues between the sites, e.g. sites 2 and 5 give 3.
        /// </summary>
        public int Length => CTerminalCleavageSiteIndex - NTerminalCleavageSiteIndex;
        public bool IsTerminalFragment => IonType != null;
        public int NTerminalCleavageSiteIndex { get; set; }
        public int CTerminalCleavageSiteIndex { get; set; }
        public string Name
        {
            get
            {
                // Terminal ions are named from type and length. Otherwise nonzero sites give e.g.
                // "I2-5". CustomName is used only when both sites are 0, and with none of these an
                // exception is thrown.
                if (IsTerminalFragment && IonType != null)
                    return ProteomicsUtility.GetFragmentIonName(IonType, Length);
                else if (NTerminalCleavageSiteIndex != 0 || CTerminalCleavageSiteIndex != 0)
                    return $"I{NTerminalCleavageSiteIndex}-{CTerminalCleavageSiteIndex}";
                else if (CustomName != null)
                    return CustomName;
                else throw new TopDownException("Cannot generate a name for this fragment.");
            }
        }

        public string? CustomName { get; set; }
        public ChemicalFormula ChemicalFormula => TheoreticalChemicalFragment.ChemicalFormula;

        public bool Overlaps(TheoreticalNamedFragment ion)
        {
            // Site intervals are half-open, so spans 0–3 and 3–5 only touch and do not overlap.
            return NTerminalCleavageSiteIndex < ion.CTerminalCleavageSiteIndex && CTerminalCleavageSiteIndex > ion.NTerminalCleavageSiteIndex;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
