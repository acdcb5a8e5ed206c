/*
 * Returns one fixed likelihood, 1.0 by default, for every cleavage regardless of residues, ion
 * type or fragmentation method, and reports the same value as the highest likelihood.
 */
using TopDown.Biochemistry;
using TopDown.Interfaces;
using TopDown.Results;

namespace TopDown.Scoring.Lambda
{
    public class MockIsoformMatcherCleavageLikelihoods : ICleavageLikelihoods
    {
        private readonly double _likelihood;

        public MockIsoformMatcherCleavageLikelihoods(double likelihood = 1.0)
        {
            _likelihood = likelihood;
        }

        public double GetCleavageLikelihood(IResidue nAminoAcid, IResidue cAminoAcid, IIonType ionType, FragmentationMethod fragmentationMethod)
        {
            return _likelihood;
        }

        public double GetHighestLikelihood()
        {
            return _likelihood;
        }
    }
}
