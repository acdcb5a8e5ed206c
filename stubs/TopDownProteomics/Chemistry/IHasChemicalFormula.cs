// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
namespace TopDownProteomics.Chemistry
{
    /// <summary>Anything that can give its chemical formula.</summary>
    public interface IHasChemicalFormula
    {
        ChemicalFormula GetChemicalFormula();
    }
}
