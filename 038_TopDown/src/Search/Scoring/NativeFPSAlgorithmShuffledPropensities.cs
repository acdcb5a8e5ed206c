/*
 * Keeps the real sequence as the decoy. For decoy scoring only, it reads each matched fragment's
 * propensity at a random cleavage site instead.
 */
using System;
using TopDown.MassSpectrometry;
using TopDown.Scoring.Lambda;
using TopDown.Tools;
using TopDownProteomics.Biochemistry;

namespace TopDown.Search.Scoring
{
    public class NativeFPSAlgorithmShuffledPropensities : NativeFPSAlgorithm, ISearchAlgorithm
    {
        public static string Key = "Native FPS Shuffle Propensities";
        protected override string ScoreKey => Key;

        public NativeFPSAlgorithmShuffledPropensities(ISearchAlgorithm childAlgorithm, ICleavageLikelihoods cleavageLikelihoods, int decoyTrials = 1000) : base(childAlgorithm, cleavageLikelihoods, decoyTrials)
        {
        }

        protected override Span<IResidue> GetDecoySequence(Span<IResidue> sequence)
        {
            // No new sequence is needed, since the randomness comes from the sites picked below.
            return sequence;
        }

        protected override double GetFragmentPropensity(Span<IResidue> sequence, string fragmentationMethod, IIonType ionType, int index, bool decoy)
        {
            if (decoy)
            {
                // The +1 keeps the site at 1 or above, so the base class's read of index - 1 stays
                // inside the sequence.
                index = RandomUtility.GetRandomInt(sequence.Length - 1) + 1;
            }
            return base.GetFragmentPropensity(sequence, fragmentationMethod, ionType, index, decoy);
        }
    }
}
