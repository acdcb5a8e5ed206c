// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
namespace TopDownProteomics.MassSpectrometry
{
    /// <summary>Isotope pattern at one charge, held as m/z values.</summary>
    public interface IChargedIsotopicDistribution : IMzIntensityData
    {
        int Charge { get; }
        double ChargeCarrier { get; }
        double MonoisotopicMass { get; }
        double MonoisotopicMz { get; }

        IChargedIsotopicDistribution CloneWithMostIntensePoints(int numberOfPoints);
        IChargedIsotopicDistribution CloneAndShift(double shiftMz);
    }
}
