/*
 * Collapses fragment coverages that the precursor-and-fragments comparer considers equal into one
 * coverage per group. Each merged coverage is a new object that copies its target, ion counts, tag
 * counts, matching fragments, precursor and processing run from the group's first member. The hits
 * of every member are then appended to it. Results are produced lazily, so nothing runs until the
 * caller enumerates them.
 */
using System.Collections.Generic;
using System.Linq;
using TopDown.Results;
using TopDown.Tools;

namespace TopDown.Search
{
    public class FragmentCoverageMerger
    {
        private readonly FragmentCoverageEqualityComparer _fragmentCoverageEqualityComparer = new FragmentCoverageEqualityComparer();

        /// <summary>
        /// Merges fragment coverages.
        /// </summary>
        public IEnumerable<FragmentCoverage> Merge(IEnumerable<FragmentCoverage> fragmentCoverages)
        {
            // GroupBy reads the whole input on the first step of enumeration and keeps each group
            // in first-seen order. The comparer decides which coverages fall into the same group.
            foreach (var groupedFragmentCoverages in fragmentCoverages.GroupBy(x => x, _fragmentCoverageEqualityComparer))
            {
                FragmentCoverage mergedFragmentCoverage = null;

                foreach (var fragmentCoverage in groupedFragmentCoverages)
                {
                    // Only the first coverage of a group supplies the copied fields; later members
                    // contribute nothing but their hits.
                    if (mergedFragmentCoverage == null)
                    {
                        mergedFragmentCoverage = new FragmentCoverage(fragmentCoverage.Target)
                        {
                            CTerminalIons = fragmentCoverage.CTerminalIons,
                            NTerminalIons = fragmentCoverage.NTerminalIons,
                            MatchTagCounts = fragmentCoverage.MatchTagCounts
                        };
                        mergedFragmentCoverage.AddMatchingTheoreticalFragments(fragmentCoverage.MatchingFragments);
                        mergedFragmentCoverage.MatchingPrecursor = fragmentCoverage.MatchingPrecursor;
                        mergedFragmentCoverage.ProcessingRun = fragmentCoverage.ProcessingRun;
                    }

                    // Runs for every member, including the first, so the merged coverage ends up
                    // with all hits of the group.
                    mergedFragmentCoverage.Hits.AddRange(fragmentCoverage.Hits);
                }

                yield return mergedFragmentCoverage;
            }
        }
    }
}
