/*
 * Pairs a high-throughput node with the results produced for it, holding either fragment coverages
 * or sequence-tag hits. Each constructor fills one of the two collections and leaves the other
 * null. Callers must therefore read Results or SequenceTagHits according to which constructor
 * built the object.
 */
using System.Collections.Generic;
using TopDown.Interfaces;
using TopDown.Results;

namespace TopDown.BasicSearch.HighThroughput
{
    public class ProcessedNode : IProcessedNode
    {
        private IHighThroughputNode _node;
        private ICollection<FragmentCoverage> _results;
        private ICollection<ISequenceTagHit> _sequenceTagResults;

        public ProcessedNode(IHighThroughputNode node, ICollection<FragmentCoverage> results)
        {
            _node = node;
            _results = results;
        }

        public ProcessedNode(IHighThroughputNode node, ICollection<ISequenceTagHit> sequenceTagResults)
        {
            _node = node;
            _sequenceTagResults = sequenceTagResults;
        }

        public IHighThroughputNode Node { get { return _node; } }

        public ICollection<FragmentCoverage> Results { get { return _results; } }

        public ICollection<ISequenceTagHit> SequenceTagHits { get { return _sequenceTagResults; } }
    }
}
