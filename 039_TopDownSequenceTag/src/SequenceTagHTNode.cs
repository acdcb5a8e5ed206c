/*
 * Runs each target in a batch through sequence tag compilation and a tag-based proteoform search,
 * records the hits on the target's history, and routes the target to a success or fail node
 * according to a condition. Compiled tags are cached by target id, so GetTags only works for
 * targets that Process has already handled. The two downstream nodes run once, after the whole
 * batch, each with its own dictionary, which may be empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.Interfaces;
using TopDown.Search;

namespace TopDown.SequenceTag
{
    public class SequenceTagHTNode : IHighThroughputNode, INotifyProgressUpdated
    {
        private SequenceTagCompiler _sequenceTagCompiler;
        private SearchTarget _searchTarget;
        private ICandidateProteoformProvider _candidateProteoformProvider;
        private ICoreInformationProvider _coreInformationProvider;
        private IAminoAcidProvider _aminoAcidProvider;
        private IHighThroughputCondition _highThoughputCondition;
        private IHighThroughputNode _successNode;
        private IHighThroughputNode _failNode;
        /// <summary>
        /// Keyed by Target.Id, so a later target with the same id overwrites the earlier entry.
        /// </summary>
        private IDictionary<int, ICollection<Tag>> _tagsByTargetId;

        public SequenceTagHTNode(SequenceTagCompiler sequenceTagCompiler, SearchTarget searchTarget,
            ICandidateProteoformProvider candidateProteoformProvider, ICoreInformationProvider coreInformationProvider,
            IAminoAcidProvider aminoAcidProvider, IHighThroughputCondition highThoughputCondition,
            IHighThroughputNode successNode, IHighThroughputNode failNode)
        {
            _sequenceTagCompiler = sequenceTagCompiler;
            _searchTarget = searchTarget;
            _candidateProteoformProvider = candidateProteoformProvider;
            _coreInformationProvider = coreInformationProvider;
            _aminoAcidProvider = aminoAcidProvider;
            _highThoughputCondition = highThoughputCondition;
            _successNode = successNode;
            _failNode = failNode;
            _tagsByTargetId = new Dictionary<int, ICollection<Tag>>();
        }

        public Tolerance CompilerTolerance
        {
            get { return _sequenceTagCompiler.CompilerTolerance; }
        }

        public int CompilerMaxTags
        {
            get { return _sequenceTagCompiler.MaxTags; }
        }

        /// <summary>
        /// One less than the compiler's minimum fragment count; for example, a minimum of 3
        /// fragments gives 2.
        /// </summary>
        public int CompilerMinTagSize
        {
            get { return _sequenceTagCompiler.MinimumFragmentsUsed - 1; }
        }

        public MassType CompilerFragmentMassType
        {
            get { return _sequenceTagCompiler.FragmentMassType; }
        }

        /// <summary>
        /// Always 1, not read from the compiler.
        /// </summary>
        public double CompilerMinScore
        {
            get { return 1; }
        }

        public SearchTarget SearchTarget
        {
            get { return _searchTarget; }
        }

        public IAminoAcidProvider AminoAcidProvider
        {
            get { return _aminoAcidProvider; }
        }


        public void Process(IDictionary<int, ITargetHistory> targetHistories)
        {
            IDictionary<int, ITargetHistory> successTargets = new Dictionary<int, ITargetHistory>();
            IDictionary<int, ITargetHistory> failTargets = new Dictionary<int, ITargetHistory>();

            int index = 0, total = targetHistories.Count;
            foreach (ITargetHistory targetHistory in targetHistories.Values)
            {
                string message = string.Format("Running sequence tag compiler on target {0} of {1}", index+1, total);
                // Progress is the zero-based count of finished targets, while the message is
                // one-based; for the second of 5 targets it reports progress 1 with "target 2 of
                // 5".
                UpdateProgress(index, total, message);
                ICollection<Tag> tags = _sequenceTagCompiler.CompileTags(targetHistory.Target.Fragments, _coreInformationProvider,
                    _aminoAcidProvider);
                _tagsByTargetId[targetHistory.Target.Id] = tags;

                message = string.Format("Running sequence tag search on target {0} of {1}", index + 1, total);
                UpdateProgress(index, total, message);
                SequenceTagSearch search = new SequenceTagSearch(tags,_candidateProteoformProvider);
                // Cast throws InvalidCastException if any search result is not an ISequenceTagHit;
                // ToList makes the history and the condition see the same list.
                IList<ISequenceTagHit> hits = search.Run().Cast<ISequenceTagHit>().ToList();

                // Hits are recorded before the condition is checked, so the history holds them
                // whichever branch the target takes.
                targetHistory.AddProcessedNode(this, hits);
                if (_highThoughputCondition.Evaluate(targetHistory.Target, hits))
                {
                    // Add throws ArgumentException if two histories in the batch share a target
                    // id.
                    successTargets.Add(targetHistory.Target.Id, targetHistory);
                }
                else
                {
                    failTargets.Add(targetHistory.Target.Id, targetHistory);
                }
                index++;
            }
            // The final report sets progress equal to total.
            UpdateProgress(total, total, "Finished running sequence tag search on targets");
            // The success branch is processed completely before the fail branch starts.
            _successNode.Process(successTargets);
            _failNode.Process(failTargets);
        }

        public ICollection<Tag> GetTags(ITargetHistory targetHistory)
        {
            // Throws KeyNotFoundException if Process has not yet handled a target with this id.
            return _tagsByTargetId[targetHistory.Target.Id];
        }

        /// <summary>
        /// Lazily yields the subtree depth-first in pre-order, with the whole success subtree
        /// before the fail subtree.
        /// </summary>
        public IEnumerable<IHighThroughputNode> GetDescendants()
        {
            yield return _successNode;
            foreach (IHighThroughputNode node in _successNode.GetDescendants()) yield return node;
            yield return _failNode;
            foreach (IHighThroughputNode node in _failNode.GetDescendants()) yield return node;
        }

        public event EventHandler<ProgressUpdatedEventArgs> ProgressUpdated;

        protected void UpdateProgress(int progress, int total, string message)
        {
            // Copying the handler first means an unsubscribe between the null check and the call
            // cannot cause a null invocation.
            var eventHandler = ProgressUpdated;
            var args = new ProgressUpdatedEventArgs(message, progress, total);
            if (eventHandler != null) eventHandler(this, args);
        }
    }
}
