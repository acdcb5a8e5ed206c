// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
using System.Collections.Generic;
using TopDownProteomics.Chemistry;

namespace TopDownProteomics.MassSpectrometry
{
    /// <summary>Computes isotope patterns from chemical formulas.</summary>
    public interface IIsotopicDistributionGenerator
    {
        IIsotopicDistribution GenerateIsotopicDistribution(IChemicalFormula chemicalFormula);
        IChargedIsotopicDistribution GenerateChargedIsotopicDistribution(IChemicalFormula chemicalFormula, int charge);
        IList<IChargedIsotopicDistribution> GenerateChargedIsotopicDistributions(IChemicalFormula chemicalFormula, int firstCharge, int lastCharge);
    }
}
