// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
namespace TopDownProteomics.Chemistry
{
    /// <summary>One isotope of an element: its exact mass, neutron count and natural abundance (0..1).</summary>
    public interface IIsotope
    {
        double AtomicMass { get; }
        int NeutronCount { get; }
        double RelativeAbundance { get; }
    }
}
