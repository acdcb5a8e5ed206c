/*
 * Groups the named fragments that share one chemical formula, so their mass comes from that
 * formula and they print together as a comma-separated list.
 */
using TopDownProteomics.Chemistry;

namespace TopDown.MassSpectrometry
{
    /// <summary>
    /// One distinct chemical formula together with every named fragment that produces it.
    /// </summary>
    public class TheoreticalChemicalFragment
    {
        public TheoreticalChemicalFragment(ChemicalFormula chemicalFormula)
        {
            ChemicalFormula = chemicalFormula;
            // Starts empty. Callers add named fragments through the getter, since only the
            // reference is read-only.
            NamedFragments = new List<TheoreticalNamedFragment>();
        }

        public ChemicalFormula ChemicalFormula { get; }

        public IList<TheoreticalNamedFragment> NamedFragments { get; }

        public double GetMass(MassType massType)
        {
            return ChemicalFormula.GetMass(massType);
        }

        public override string ToString()
        {
            // Gives an empty string when no named fragment has been added.
            return string.Join(", ", NamedFragments);
        }
    }
}
