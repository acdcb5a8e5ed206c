// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
using TopDownProteomics.Chemistry;

namespace TopDownProteomics.ProForma.Validation
{
    /// <summary>A resolved modification: the mass it adds.</summary>
    public interface IProteoformMassDelta
    {
        double GetMass(MassType massType);
    }
}
