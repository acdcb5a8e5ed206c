/*
 * Builds each decoy as a random reordering of the hit's own residues, which keeps its length and
 * composition.
 */
using System;
using TopDown.MassSpectrometry;
using TopDown.Scoring.Lambda;
using TopDown.Tools;
using System.Linq;
using TopDownProteomics.Biochemistry;

namespace TopDown.Search.Scoring
{
    public class NativeFPSAlgorithmShuffle : NativeFPSAlgorithm, ISearchAlgorithm
    {
        public static string Key = "Native FPS Shuffle";
        protected override string ScoreKey => Key;

        public NativeFPSAlgorithmShuffle(ISearchAlgorithm childAlgorithm, ICleavageLikelihoods cleavageLikelihoods, int decoyTrials = 1000) : base(childAlgorithm, cleavageLikelihoods, decoyTrials)
        {
        }

        protected override Span<IResidue> GetDecoySequence(Span<IResidue> sequence)
        {
            var permutation = RandomUtility.GetRandomPermutation(sequence.Length);
            // The sequence is copied first, so the hit's own residues stay in order.
            var decoy = sequence.ToArray();
            // Sorting a copy of the permutation as keys moves residue i to slot permutation[i]:
            // keys [2,0,1] turn ABC into BCA.
            Array.Sort(permutation.ToArray(), decoy);
            return decoy;
        }
    }
}
