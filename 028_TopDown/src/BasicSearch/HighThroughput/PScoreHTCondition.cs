/*
 * Passes a target when the smallest PScore over all hits in all fragment coverages is at or below
 * the maximum. For example, with a maximum of 1e-4 and PScores of 3e-3 and 5e-6, the smallest
 * value is 5e-6, so the target passes.
 */
using System.Collections.Generic;
using System.Linq;
using TopDown.Interfaces;

namespace TopDown.BasicSearch.HighThroughput
{
    public class PScoreHTCondition : IHighThroughputCondition
    {
        private double _maxPScore;

        public PScoreHTCondition(double maxPScore)
        {
            _maxPScore = maxPScore;
        }

        public bool Evaluate(TargetFragmentCoveragesPair targetFragmentCoveragesPair)
        {
            // No hits means no pass, and avoids Min on an empty sequence.
            if (!targetFragmentCoveragesPair.FragmentCoverages.SelectMany(f => f.Hits).Any())
                return false;

            return targetFragmentCoveragesPair.FragmentCoverages.SelectMany(f => f.Hits).Min(h => h.ProbabilityScore) <= _maxPScore;
        }

        /// <summary>
        /// No PScore check is done for sequence-tag hits; this form returns false for every input.
        /// </summary>
        public bool Evaluate(Target target, ICollection<ISequenceTagHit> sequenceTagHits)
        {
            return false;
        }
    }
}
