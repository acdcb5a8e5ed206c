using System.Collections.Generic;

namespace TopDown.Results
{
    /// <summary>
    /// What a search found for one target.
    /// </summary>
    public class FragmentCoverage
    {
        public FragmentCoverage()
        {
        }

        public FragmentCoverage(Target target)
        {
            Target = target;
        }

        public Target Target { get; set; }

        /// <summary>
        /// The hits of one candidate proteoform on the target.
        /// </summary>
        public ICollection<Hit> Hits { get; } = new List<Hit>();

        /// <summary>
        /// The theoretical fragments of the candidate that matched observed fragments.
        /// </summary>
        public ICollection<MatchedTheoreticalFragment> MatchingFragments { get; } = new List<MatchedTheoreticalFragment>();

        public int MatchingFragmentsCount => MatchingFragments.Count;
    }
}
