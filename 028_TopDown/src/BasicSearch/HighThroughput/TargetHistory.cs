/*
 * Records, for one target and its file, the nodes processed so far. Each AddProcessedNode overload
 * wraps a node with either its fragment coverages or its sequence-tag hits in a ProcessedNode and
 * appends it to the list supplied at construction.
 */
using System.Collections.Generic;
using TopDown.Interfaces;
using TopDown.Results;

namespace TopDown.BasicSearch.HighThroughput
{
    public class TargetHistory : ITargetHistory
    {
        private readonly Target _target;
        private readonly string _file;
        /// <summary>
        /// This is the caller's list instance, not a copy. Additions are visible to anyone else
        /// holding it, and ProcessedNodes exposes the same live list.
        /// </summary>
        private readonly IList<IProcessedNode> _processedNodes;

        public TargetHistory(Target target, string file, IList<IProcessedNode> processedNodes)
        {
            _target = target;
            _file = file;
            _processedNodes = processedNodes;
        }

        public Target Target => _target;

        public string File => _file;

        public IEnumerable<IProcessedNode> ProcessedNodes => _processedNodes;

        public void AddProcessedNode(IHighThroughputNode node, ICollection<FragmentCoverage> results)
        {
            _processedNodes.Add(new ProcessedNode(node, results));
        }

        public void AddProcessedNode(IHighThroughputNode node, ICollection<ISequenceTagHit> sequenceTagHits)
        {
            _processedNodes.Add(new ProcessedNode(node, sequenceTagHits));
        }

    }
}
