/*
 * Treats two fragment coverages as equal when they share the same matching precursor and their
 * distinct matching fragments form equivalent collections whose members are compared by reference.
 * The hash mixes the same two parts, so coverages that compare equal also land in the same hash
 * bucket.
 */
using System.Collections.Generic;
using TopDown.InstrumentData;
using TopDown.Results;
using TopDown.Tools;

namespace TopDown.Search
{
    public class FragmentCoverageEqualityComparer : EqualityComparer<FragmentCoverage>
    {
        private readonly CollectionEquivalentComparer<INeutralMassSummary> _fragmentsComparer = new CollectionEquivalentComparer<INeutralMassSummary>(new ReferenceEqualityComparer<INeutralMassSummary>());

        public override bool Equals(FragmentCoverage x, FragmentCoverage y)
        {
            return x.MatchingPrecursor == y.MatchingPrecursor &&
                   _fragmentsComparer.Equals(x.MatchingFragments.GetDistinctMatchingFragments(), y.MatchingFragments.GetDistinctMatchingFragments());
        }

        public override int GetHashCode(FragmentCoverage obj)
        {
            var h = obj.MatchingPrecursor.GetHashCode();
            // Multiplying the precursor hash by 23 before adding the fragment-collection hash
            // makes both parts affect the result.
            h = 23 * h + _fragmentsComparer.GetHashCode(obj.MatchingFragments.GetDistinctMatchingFragments());
            return h;
        }
    }
}
