/*
 * Runs one search over the targets in a set of target histories and sends each history down one of
 * two downstream nodes. Process gathers the targets, runs the search, records each result's
 * fragment coverages on that target's history, then splits the histories by the condition and
 * passes the success group on before the fail group. Progress events from the runner are raised
 * again from this node, carrying this node's own status text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.Interfaces;
using TopDown.Search;

namespace TopDown.BasicSearch.HighThroughput
{
    public class SearchHTNode : IHighThroughputSearchNode
    {
        private readonly ISearchRunner _searchRunner;
        private readonly SearchParameters _searchParameters;
        private readonly SearchTarget _searchTarget;
        private readonly string _name;

        private readonly IHighThroughputCondition _condition;
        private readonly IHighThroughputNode _successNode;
        private readonly IHighThroughputNode _failNode;

        /// <summary>
        /// Set when Process starts and written into every forwarded progress event; it is empty
        /// before the first run.
        /// </summary>
        private string _statusMessage;

        public SearchHTNode(ISearchRunner searchRunner, SearchParameters searchParameters, SearchTarget searchTarget, string name, IHighThroughputCondition condition, IHighThroughputNode successNode, IHighThroughputNode failNode)
        {
            _searchRunner = searchRunner;
            _searchParameters = searchParameters;
            _searchTarget = searchTarget;
            _name = name;
            _condition = condition;
            _successNode = successNode;
            _failNode = failNode;
            _statusMessage = "";
        }

        public string Name { get { return _name; } }
        public SearchParameters SearchParameters { get { return _searchParameters; } }
        public SearchTarget SearchTarget { get { return _searchTarget; } }
        public ISearchRunner SearchRunner { get { return _searchRunner; } }

        public void Process(IDictionary<int, ITargetHistory> targetHistories)
        {
            IList<Target> targets = targetHistories.Values.Select(t => t.Target).ToList();
            _statusMessage = string.Format("Running search {0} on {1} targets.", _name, targets.Count);
            // Attached before RunSearch so that progress raised during the search reaches
            // OnSearchProgressUpdated.
            _searchRunner.ProgressUpdated += OnSearchProgressUpdated;
            IEnumerable<TargetFragmentCoveragesPair> searchResults = _searchRunner.RunSearch(targets);

            // Targets the runner returns no result for end up in neither dictionary, so neither
            // branch receives them.
            IDictionary<int, ITargetHistory> satisfiedHistories = new Dictionary<int, ITargetHistory>();
            IDictionary<int, ITargetHistory> failedHistories = new Dictionary<int, ITargetHistory>();
            foreach (TargetFragmentCoveragesPair pair in searchResults)
            {
                // The lookup expects the input keys to be target Ids; a result whose Id is missing
                // throws KeyNotFoundException.
                ITargetHistory history = targetHistories[pair.Target.Id];
                history.AddProcessedNode(this, pair.FragmentCoverages);
                if (_condition.Evaluate(pair))
                {
                    // Dictionary.Add throws ArgumentException if the runner returns the same
                    // target twice.
                    satisfiedHistories.Add(history.Target.Id, history);
                }
                else
                {
                    failedHistories.Add(history.Target.Id, history);
                }
            }

            // Both branches are called, even when their group is empty.
            _successNode.Process(satisfiedHistories);
            _failNode.Process(failedHistories);
        }

        public event EventHandler<ProgressUpdatedEventArgs> ProgressUpdated;

        protected void OnSearchProgressUpdated(object sender, ProgressUpdatedEventArgs progressUpdatedEventArgs)
        {
            EventHandler<ProgressUpdatedEventArgs> handler = ProgressUpdated;
            // Keeps the runner's Progress and Total but replaces its message with this node's
            // status text.
            progressUpdatedEventArgs = new ProgressUpdatedEventArgs(_statusMessage, progressUpdatedEventArgs.Progress, progressUpdatedEventArgs.Total);
            if (handler != null) handler(this, progressUpdatedEventArgs);
        }

        /// <summary>
        /// A lazy, depth-first, pre-order walk: the success branch and everything under it, then
        /// the fail branch; a node that can be reached through both branches is yielded twice.
        /// </summary>
        public IEnumerable<IHighThroughputNode> GetDescendants()
        {
            yield return _successNode;
            foreach (IHighThroughputNode node in _successNode.GetDescendants())
            {
                yield return node;
            }
            yield return _failNode;
            foreach (IHighThroughputNode node in _failNode.GetDescendants())
            {
                yield return node;
            }
        }
    }
}
