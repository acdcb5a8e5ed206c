/*
 * Passes a target when its hit count reaches _minHits. For fragment coverages the hits of every
 * coverage are summed; for sequence tags the count is the size of the hit collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.BasicSearch.HighThroughput;
using TopDown.Interfaces;
using TopDown.Results;

namespace TopDown.BasicSearch.HighThroughput
{
    public class NumHitsHTCondition : IHighThroughputCondition
    {
        private int _minHits;

        public NumHitsHTCondition(int minHits)
        {
            _minHits = minHits;
        }

        public bool Evaluate(TargetFragmentCoveragesPair targetFragmentCoveragesPair)
        {
            // An empty coverage list fails even when _minHits is zero or negative.
            if (targetFragmentCoveragesPair.FragmentCoverages.Count == 0)
                return false;

            return targetFragmentCoveragesPair.FragmentCoverages.SelectMany(f => f.Hits).Count() >= _minHits;
        }

        public bool Evaluate(Target target, ICollection<ISequenceTagHit> sequenceTagHits)
        {
            // An empty collection passes only when _minHits is zero or less.
            return sequenceTagHits.Count >= _minHits;
        }
    }
}
