/*
 * Passes on only the target histories whose target meets fragment-count and precursor-mass limits,
 * and hands them to a single next node. Process walks the input once. It raises a progress event
 * before each check and one more after the loop, and it calls the next node even when no target
 * passes. Setting any limit to a negative value turns that check off.
 */
using System;
using System.Collections.Generic;
using TopDown.InstrumentData;
using TopDown.Interfaces;

namespace TopDown.BasicSearch.HighThroughput
{
    // Announces its progress interface, which HighThroughputLogic requires of every node.
    public class TargetFilterHTNode : IHighThroughputNode, INotifyProgressUpdated
    {
        /// <summary>
        /// Both fragment bounds are inclusive and are compared with FragmentsCount.
        /// </summary>
        private readonly int _minFragments;
        private readonly int _maxFragments;
        /// <summary>
        /// Compared only with precursors whose MassType equals _massType.
        /// </summary>
        private readonly double _minPrecursorMass;
        private readonly MassType _massType;
        private readonly IHighThroughputNode _nextNode;

        public TargetFilterHTNode(int minFragments, int maxFragments, double minPrecursorMass, MassType massType, IHighThroughputNode nextNode)
        {
            _minFragments = minFragments;
            _maxFragments = maxFragments;
            _minPrecursorMass = minPrecursorMass;
            _massType = massType;
            _nextNode = nextNode;
        }

        public void Process(IDictionary<int, ITargetHistory> targetHistories)
        {
            IDictionary<int, ITargetHistory> filteredHistories = new Dictionary<int, ITargetHistory>();
            int current = 0;
            int total = targetHistories.Count;
            foreach (KeyValuePair<int, ITargetHistory> pair in targetHistories)
            {
                // current counts the targets already checked, so 3 targets report 0/3, 1/3 and
                // 2/3, then 3/3 from the final update.
                string message = string.Format("Checking filter on target {0} of {1}", current + 1, total);
                UpdateProgress(current, total, message);
                Target target = pair.Value.Target;
                if (CheckFilter(target))
                {
                    // Keeps the original key, so the next node sees a subset of the input's keys.
                    filteredHistories.Add(pair);
                }
                current++;
            }
            UpdateProgress(total, total, "Finished filtering targets");
            _nextNode.Process(filteredHistories);
        }

        private bool CheckFilter(Target target)
        {
            // Evaluated in this order with short-circuiting, so the later checks are skipped once
            // one fails.
            return CheckMinFragments(target)
                   && CheckMaxFragments(target)
                   && CheckMinMass(target);
        }

        private bool CheckMinFragments(Target target)
        {
            if (_minFragments < 0) { return true; }
            if (target.FragmentsCount >= _minFragments) { return true; }
            return false;
        }

        private bool CheckMaxFragments(Target target)
        {
            if (_maxFragments < 0) { return true; }
            if (target.FragmentsCount <= _maxFragments) { return true; }
            return false;
        }

        private bool CheckMinMass(Target target)
        {
            if (_minPrecursorMass < 0) { return true; }
            // Passes if any single precursor of the chosen type reaches the minimum. For example,
            // with a minimum of 1000, a precursor of another type at 2000 does not count, and a
            // target with no precursors fails.
            foreach (INeutralMassSummary precursor in target.Precursors)
            {
                if (precursor.MassType == _massType && precursor.Mass >= _minPrecursorMass)
                {
                    return true;
                }
            }
            return false;
        }

        public event EventHandler<ProgressUpdatedEventArgs> ProgressUpdated;

        protected void UpdateProgress(int progress, int total, string message)
        {
            EventHandler<ProgressUpdatedEventArgs> handler = ProgressUpdated;
            ProgressUpdatedEventArgs args = new ProgressUpdatedEventArgs(message, progress, total);
            if (handler != null) handler(this, args);
        }

        /// <summary>
        /// A lazy pre-order walk: the next node first, then everything below it.
        /// </summary>
        public IEnumerable<IHighThroughputNode> GetDescendants()
        {
            yield return _nextNode;
            foreach (IHighThroughputNode node in _nextNode.GetDescendants())
            {
                yield return node;
            }
        }
    }
}
