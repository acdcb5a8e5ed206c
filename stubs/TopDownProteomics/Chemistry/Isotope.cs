// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
namespace TopDownProteomics.Chemistry
{
    /// <summary>Plain isotope value.</summary>
    public class Isotope : IIsotope
    {
        public Isotope(double atomicMass, int neutronCount, double relativeAbundance)
        {
            AtomicMass = atomicMass;
            NeutronCount = neutronCount;
            RelativeAbundance = relativeAbundance;
        }

        public double AtomicMass { get; }
        public int NeutronCount { get; }
        public double RelativeAbundance { get; }

        public override string ToString() => $"{AtomicMass} ({RelativeAbundance})";
    }
}
