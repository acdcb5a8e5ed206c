/*
 * Declares lookups of cleavage likelihood between an N-side and a C-side residue for an ion type
 * and fragmentation method, by residue or by symbol, and the highest such likelihood.
 */
using TopDown.MassSpectrometry;
using TopDown.Proteomics;
using TopDownProteomics.Biochemistry;

namespace TopDown.Scoring.Lambda
{
    public interface ICleavageLikelihoods
    {
        double GetCleavageLikelihood(IResidue nAminoAcid, IResidue cAminoAcid, IIonType ionType, string fragmentationMethodId);
        double GetCleavageLikelihood(char nAminoAcidSymbol, char cAminoAcidSymbol, IIonType ionType, string fragmentationMethodId);
        double GetHighestLikelihood();
    }
}
