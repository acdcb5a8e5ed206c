/*
 * Passes a target when its smallest E-value over all hits in all fragment coverages is at or below
 * the maximum. For example, with a maximum of 0.01 and E-values of 0.5 and 0.002, the smallest
 * value is 0.002, so the target passes.
 */
using System.Collections.Generic;
using System.Linq;
using TopDown.Interfaces;

namespace TopDown.BasicSearch.HighThroughput
{
    public class EValueHTCondition : IHighThroughputCondition
    {
        private double _maxEValue;

        public EValueHTCondition(double maxEValue)
        {
            _maxEValue = maxEValue;
        }

        public bool Evaluate(TargetFragmentCoveragesPair targetFragmentCoveragesPair)
        {
            // No hits means no pass, and avoids Min on an empty sequence.
            if (!targetFragmentCoveragesPair.FragmentCoverages.SelectMany(f => f.Hits).Any())
                return false;

            return targetFragmentCoveragesPair.FragmentCoverages.SelectMany(f => f.Hits).Min(h => h.ExpectedValueScore) <= _maxEValue;
        }

        /// <summary>
        /// No E-value check is done for sequence-tag hits; this form returns false for every input.
        /// </summary>
        public bool Evaluate(Target target, ICollection<ISequenceTagHit> sequenceTagHits)
        {
            return false;
        }
    }
}
