/*
 * Runs set-cover parsimony over every hit drawn from the given coverages, treating the neutral
 * masses as the elements to cover. Each hit covers the neutral-mass summaries inferred from its
 * own coverage's fragment matches. Each hit is weighted by either its lambda likelihood score or
 * its probability score. The value the algorithm returns for each hit is written back to that
 * hit's parsimony score.
 */
using System.Linq;
using TopDown.Results;

namespace TopDown.Search
{
    public class HitParsimony
    {
        public void Run(System.Collections.Generic.IEnumerable<InstrumentData.INeutralMassSummary> neutralMasses, System.Collections.Generic.IEnumerable<FragmentCoverage> hits, System.Collections.Generic.IEnumerable<FragmentCoverage> decoyHits, bool rankByCScore)
        {
            var algorithm = new SetCoverParsimony<InstrumentData.INeutralMassSummary, Hit>();
            // A hit's covered elements come from every match of every matching fragment in its
            // coverage, each converted to a neutral-mass summary. The score selector is chosen per
            // hit by the rankByCScore flag.
            var parsimonyResults = algorithm.Run(
                neutralMasses,
                hits.SelectMany(x=>x.Hits),
                x => x.FragmentCoverage.MatchingFragments.SelectMany(m => m.Matches).Select(m => InferredMassFromSummary.GetSummary(m.MatchingFragment)),
                h=> rankByCScore ? h.LambdaLikelihoodScore : h.ProbabilityScore);

            // Only hits that appear as keys in the parsimony result get a parsimony score; any
            // others keep their existing value.
            foreach (var hitScore in parsimonyResults)
            {
                hitScore.Key.ParsimonyScore = hitScore.Value;
            }
        }
    }
}
