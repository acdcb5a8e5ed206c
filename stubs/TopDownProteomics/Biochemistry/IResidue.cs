// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
using TopDownProteomics.Chemistry;

namespace TopDownProteomics.Biochemistry
{
    /// <summary>An amino-acid residue: one-letter symbol, name, formula and masses.</summary>
    public interface IResidue : IHasChemicalFormula, IHasMass
    {
        char Symbol { get; }
        string Name { get; }
    }
}
