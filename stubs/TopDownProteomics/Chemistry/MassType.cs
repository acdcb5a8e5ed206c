// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
namespace TopDownProteomics.Chemistry
{
    /// <summary>Which of the two masses a caller asks for.</summary>
    public enum MassType
    {
        Monoisotopic,
        Average
    }
}
