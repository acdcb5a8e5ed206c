/*
 * Passes a target only when the lowest CScore over all hits of all its fragment coverages reaches
 * the minimum. For example, with a minimum of 40 and hit CScores of 55 and 38, the lowest value is
 * 38, so the target fails.
 */
using System.Collections.Generic;
using System.Linq;
using TopDown.Interfaces;

namespace TopDown.BasicSearch.HighThroughput
{
    public class CScoreHTCondition : IHighThroughputCondition
    {
        private double _minCScore;

        public CScoreHTCondition(double minCScore)
        {
            _minCScore = minCScore;
        }

        public bool Evaluate(TargetFragmentCoveragesPair targetFragmentCoveragesPair)
        {
            // A target with no hits never passes, and Min would throw on an empty sequence.
            if (!targetFragmentCoveragesPair.FragmentCoverages.SelectMany(f => f.Hits).Any())
                return false;

            return targetFragmentCoveragesPair.FragmentCoverages.SelectMany(f => f.Hits).Min(h => h.CScore) >= _minCScore;
        }

        /// <summary>
        /// The sequence-tag form returns false for every input, so this condition alone never
        /// passes a tag-based node.
        /// </summary>
        public bool Evaluate(Target target, ICollection<ISequenceTagHit> sequenceTagHits)
        {
            return false;
        }
    }
}
