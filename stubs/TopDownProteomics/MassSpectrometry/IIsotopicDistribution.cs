// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
using System.Collections.Generic;

namespace TopDownProteomics.MassSpectrometry
{
    /// <summary>Neutral isotope pattern: parallel masses and intensities, sorted by mass.</summary>
    public interface IIsotopicDistribution
    {
        double MonoisotopicMass { get; }
        int Length { get; }
        IList<double> Masses { get; }
        IList<double> Intensities { get; }

        IChargedIsotopicDistribution CreateChargedDistribution(int charge, bool positiveCharge = true);
        IIsotopicDistribution CloneAndShift(double shift);
    }
}
