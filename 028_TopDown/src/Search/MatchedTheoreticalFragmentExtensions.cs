using System.Collections.Generic;
using System.Linq;
using TopDown.InstrumentData;
using TopDown.Search;

namespace TopDown.Results
{
    public static class MatchedTheoreticalFragmentExtensions
    {
        /// <summary>
        /// The stored observed masses behind the matches of these fragments, each once (an
        /// observed mass matched by several fragments counts once).
        /// </summary>
        public static IEnumerable<INeutralMassSummary> GetDistinctMatchingFragments(this IEnumerable<MatchedTheoreticalFragment> fragments)
        {
            return fragments.SelectMany(f => f.Matches).Select(m => InferredMassFromSummary.GetSummary(m.MatchingFragment)).Distinct();
        }
    }
}
