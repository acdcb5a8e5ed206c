/*
 * Groups the search hits read back for one target under that target's id.
 */
using System.Collections.Generic;

namespace TopDown.Domain.Results
{
    /// <summary>
    /// The search hits of one target
    /// </summary>
    public class TargetHitsSummary
    {
        private readonly List<SearchHitSummary> _hits = new List<SearchHitSummary>();

        public TargetHitsSummary(int targetId)
        {
            TargetId = targetId;
        }

        public int TargetId { get; private set; }

        /// <summary>
        /// Returns the internal list itself, so callers add hits through it; the list can't be
        /// replaced.
        /// </summary>
        public IList<SearchHitSummary> Hits
        {
            get { return _hits; }
        }
    }
}
