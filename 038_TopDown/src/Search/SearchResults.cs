/*
 * Pairs the parameters a search ran with and its target-hit pairs, both kept as the given
 * references behind get-only properties.
 */
using TopDown.Results;
using TopDownProteomics.Chemistry;

namespace TopDown.Search
{
    public class SearchResults : ISearchResults
    {
        public SearchResults(IParametersBase searchParameters, ICollection<ITargetHitsPair> targetHitsPairs)
        {
            SearchParameters = searchParameters;
            TargetHitsPairs = targetHitsPairs;
        }

        public IParametersBase SearchParameters { get; }

        public ICollection<ITargetHitsPair> TargetHitsPairs { get; }
    }
}
