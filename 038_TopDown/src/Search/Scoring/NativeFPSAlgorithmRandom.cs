/*
 * Builds decoys of the hit's length in which each position is an independent random pick from the
 * provider's residue list, so the composition is not kept.
 */
using System.Collections.Generic;
using System.Linq;
using TopDown.Scoring.Lambda;
using TopDown.Tools;
using System;
using TopDown.MassSpectrometry;
using TopDownProteomics.Biochemistry;

namespace TopDown.Search.Scoring
{
    public class NativeFPSAlgorithmRandom : NativeFPSAlgorithm, ISearchAlgorithm
    {
        public static String Key = "Native FPS Random";
        private IList<IResidue> _residues;

        protected override string ScoreKey => Key;

        public NativeFPSAlgorithmRandom(ISearchAlgorithm childAlgorithm, ICleavageLikelihoods cleavageLikelihoods, IResidueProvider residueProvider, int decoyTrials = 1000) : base(childAlgorithm, cleavageLikelihoods, decoyTrials)
        {
            // The list is copied once, so every decoy draws from the same list; a residue listed
            // twice gets two slots to be drawn from.
            _residues = residueProvider.GetResidues().ToList();
        }

        protected override Span<IResidue> GetDecoySequence(Span<IResidue> sequence)
        {
            // A new array is made on each call, so the hit's sequence is never altered.
            var decoy = new IResidue[sequence.Length];
            for (int i = 0; i < decoy.Length; ++i)
            {
                var randomIndex = RandomUtility.GetRandomInt(_residues.Count);
                decoy[i] = _residues[randomIndex];
            }
            return decoy;
        }
    }
}
