using TopDownProteomics.MassSpectrometry;

namespace TopDown.MassSpectrometry
{
    /// <summary>
    /// A theoretical fragment at one charge, with its charged isotopic distribution.
    /// </summary>
    public class TheoreticalChargedIon
    {
        public TheoreticalChargedIon(TheoreticalChemicalFragment ion, IChargedIsotopicDistribution chargedIsotopicDistribution)
        {
            Ion = ion;
            ChargedIsotopicDistribution = chargedIsotopicDistribution;
        }

        public TheoreticalChemicalFragment Ion { get; }

        public IChargedIsotopicDistribution ChargedIsotopicDistribution { get; }
    }
}
