/*
 * Keeps one fragment coverage per proteoform identity, where identity is the sequence, the first
 * hit's hash code and the terminal modifications. When two coverages collide, the one with more
 * hits, or else a lower first-hit score, is kept; rankByCScore chooses whether that score is the
 * lambda likelihood or the probability. The discarded coverage's likelihood is removed from the
 * posterior aggregate, so the aggregate counts each identity once.
 */
using System.Collections.Generic;
using System.Linq;
using TopDown.Results;
using TopDown.Scoring.Lambda;

namespace TopDown.Search
{
    public class DuplicateHitRemover
    {
        public IEnumerable<FragmentCoverage> RemoveDuplicateHits(IEnumerable<FragmentCoverage> fragmentCoverages, IPosteriorProbabilityScore posteriorProbabilityScore, bool rankByCScore)
        {
            var map = new Dictionary<string, FragmentCoverage>();
            foreach (var currentFragmentCoverage in fragmentCoverages)
            {
                var uniqKey = GetUniqueProteoformKey(currentFragmentCoverage.Hits.First());

                if (map.ContainsKey(uniqKey))
                {
                    var existingFragmentCoverage = map[uniqKey];

                    double existingScore =
                        rankByCScore ?
                        existingFragmentCoverage.Hits.First().LambdaLikelihoodScore :
                        existingFragmentCoverage.Hits.First().ProbabilityScore;

                    double score = rankByCScore ?
                        currentFragmentCoverage.Hits.First().LambdaLikelihoodScore :
                        currentFragmentCoverage.Hits.First().ProbabilityScore;

                    // More hits win even with a worse score: an existing 2 hits at 0.01 is
                    // replaced by 3 hits at 0.5. With equal hit counts and equal scores, the
                    // existing coverage stays.
                    if (currentFragmentCoverage.Hits.Count > existingFragmentCoverage.Hits.Count || score < existingScore)
                    {
                        posteriorProbabilityScore.RemoveFromAggregate(existingFragmentCoverage.Hits.First().LikelihoodQuad, 1);
                        map[uniqKey] = currentFragmentCoverage;
                    }
                    else
                    {
                        posteriorProbabilityScore.RemoveFromAggregate(currentFragmentCoverage.Hits.First().LikelihoodQuad, 1);
                    }
                }
                else
                {
                    map.Add(uniqKey, currentFragmentCoverage);
                }
            }

            // The values come back in dictionary order, which is not necessarily the input order.
            return map.Values;
        }

        private string GetUniqueProteoformKey(Hit hit)
        {
            var proteoform = hit.Proteoform.Proteoform;
            // Null terminal modifications become empty text, so an unmodified sequence ABC with
            // hash h gives the key "ABC_h__".
            return proteoform.Sequence + "_" + hit.HashCode + "_" + (proteoform.NTerminalModification == null ? "" : proteoform.NTerminalModification.ToString()) + "_" + (proteoform.CTerminalModification == null ? "" : proteoform.CTerminalModification.ToString());
        }
    }
}
