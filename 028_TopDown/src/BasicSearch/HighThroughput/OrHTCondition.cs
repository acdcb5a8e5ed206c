/*
 * Combines two high-throughput conditions so a target passes when either one passes, for both the
 * fragment-coverage and the sequence-tag form of Evaluate. The || short-circuits, so the second
 * condition is evaluated only when the first one fails.
 */
using TopDown.Interfaces;
using System.Collections.Generic;
namespace TopDown.BasicSearch.HighThroughput
{
    public class OrHTCondition : IHighThroughputCondition
    {
        private IHighThroughputCondition _input1;
        private IHighThroughputCondition _input2;

        public OrHTCondition(IHighThroughputCondition input1, IHighThroughputCondition input2)
        {
            _input1 = input1;
            _input2 = input2;
        }

        public bool Evaluate(TargetFragmentCoveragesPair targetFragmentCoveragesPair)
        {
            return _input1.Evaluate(targetFragmentCoveragesPair) || _input2.Evaluate(targetFragmentCoveragesPair);
        }

        public bool Evaluate(Target target, ICollection<ISequenceTagHit> sequenceTagHits)
        {
            return _input1.Evaluate(target, sequenceTagHits) || _input2.Evaluate(target, sequenceTagHits);
        }
    }
}
