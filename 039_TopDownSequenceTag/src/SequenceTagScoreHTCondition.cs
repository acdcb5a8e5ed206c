/*
 * Condition that passes a target when the highest score among its sequence tag hits is at least
 * the minimum given to the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using TopDown.Interfaces;

namespace TopDown.SequenceTag
{
    public class SequenceTagScoreHTCondition : IHighThroughputCondition
    {
        private readonly double _minValue;

        public SequenceTagScoreHTCondition(double minValue)
        {
            _minValue = minValue;
        }

        public bool Evaluate(TargetFragmentCoveragesPair targetFragmentCoveragesPair)
        {
            return false;
        }

        public bool Evaluate(Target target, ICollection<ISequenceTagHit> sequenceTagHits)
        {
            // With no hits the target fails here, since Max on an empty collection would throw.
            if(sequenceTagHits.Count == 0) return false;
            return sequenceTagHits.Max(s => s.Score) >= _minValue;
        }
    }
}
