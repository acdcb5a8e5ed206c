/*
 * Describes one theoretical fragment at a given charge, with its m/z and charged isotopic
 * distribution.
 */
using TopDown.Chemistry;

namespace TopDown.Deconvolution
{
    public class TheoreticalChargedIon
    {
        public TheoreticalChemicalFragment Ion { get; set; }
        public int Charge { get; set; }
        public double Mz { get; set; }
        public ChargedIsotopicDistribution ChargedIsotopicDistribution { get; set; }
    }
}
