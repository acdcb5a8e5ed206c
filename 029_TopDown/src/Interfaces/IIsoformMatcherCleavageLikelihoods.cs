using TopDown.MassSpectrometry;

namespace TopDown.Interfaces
{
    public interface IIsoformMatcherCleavageLikelihoods
    {
        /// <summary>
        /// Gets the cleavage likelihood.
        /// </summary>
        /// <param name="nAminoAcid">The n-amino acid.</param>
        /// <param name="cAminoAcid">The c-amino acid.</param>
        /// <param name="ionType">Type of ion.</param>
        /// <param name="fragmentationMethod">The fragmentation method.</param>
        /// <returns></returns>
        double GetCleavageLikelihood(IResidue nAminoAcid, IResidue cAminoAcid, IonType ionType, FragmentationMethod fragmentationMethod);
        
        /// <summary>
        /// The maximum cleavage likelihood, usable as an upper bound when normalizing.
        /// </summary>
        double GetHighestLikelihood();
    }
}
