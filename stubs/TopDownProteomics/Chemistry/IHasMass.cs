// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
namespace TopDownProteomics.Chemistry
{
    /// <summary>Anything that has a monoisotopic and an average mass.</summary>
    public interface IHasMass
    {
        double GetMass(MassType massType);
    }
}
