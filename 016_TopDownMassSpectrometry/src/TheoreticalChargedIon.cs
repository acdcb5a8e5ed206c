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

        public int Charge => ChargedIsotopicDistribution.Charge;

        /// <summary>
        /// The m/z of the distribution's first (lightest) peak.
        /// </summary>
        public double Mz => ChargedIsotopicDistribution.FirstMz;
    }
}
