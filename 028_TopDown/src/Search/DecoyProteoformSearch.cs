/*
 * Scores an observed spectrum against randomly shuffled copies of one proteoform to form a decoy
 * set. RunDecoys shuffles, wraps and matches the proteoform `number` times, keeping every
 * coverage. It also tracks the largest lambda-model total area seen. That maximum is turned into a
 * worst likelihood and returned with the coverages in a DecoyResult.
 */
using System.Collections.Generic;
using Quadruple;
using TopDown.Database;
using TopDown.Interfaces;
using TopDown.InstrumentData;
using TopDown.Scoring.Lambda;
using TopDown.Results;
using TopDown.Tools;

namespace TopDown.Search
{
    public class DecoyProteoformSearch
    {
        private readonly ICoreInformationProvider _coreInformationProvider;
        private readonly LambdaModel _lambdaModel;
        private readonly ProteoformMatcher _proteoformMatcher;
        public DecoyProteoformSearch(LambdaModel lambdaModel, ProteoformMatcher proteoformMatcher, ICoreInformationProvider coreInformationProvider)
        {
            _lambdaModel = lambdaModel;
            _proteoformMatcher = proteoformMatcher;
            _coreInformationProvider = coreInformationProvider;
        }
        
        public ProteoformMatcher ProteoformMatcher => _proteoformMatcher;

        public DecoyResult RunDecoys(MatcherTargetInfo matcherTargetInfo,
            Tolerance fragmentTolerance,
            Proteoform proteoform, int number)
        {
            var hits = new List<FragmentCoverage>();
            // Starts at 0 and only grows through ReplaceIfMore, so with number 0 the worst
            // likelihood is derived from a score of 0.
            var worstPossibleScore = new Quad(0);
            for (int i = 0; i < number; i++)
            {
                var shuffledProteoform = proteoform.GetShuffledProteoform();
                var candidate = CandidateProteoform.Create(shuffledProteoform, _coreInformationProvider);
                // The full range here is based on UnmodifiedSequence length, while the main search
                // uses Sequence.
                var fragmentCoverage = _proteoformMatcher.Match(matcherTargetInfo, candidate, 0, shuffledProteoform.UnmodifiedSequence.Length - 1, matcherTargetInfo.Precursors, fragmentTolerance, _lambdaModel);
                // Every coverage is kept unfiltered, including weak ones, so the decoy set
                // reflects all shuffles.
                hits.Add(fragmentCoverage);
                // The area spans residues 0 to Residues.Length and uses the matched precursor's
                // mass when one exists, otherwise null.
                var cScore = _lambdaModel.GetTotalArea(matcherTargetInfo, shuffledProteoform.GetMass(matcherTargetInfo.PrecursorMassType), fragmentCoverage.MatchingPrecursor?.Mass, candidate, 0, candidate.Residues.Length, fragmentTolerance);
                MathUtility.ReplaceIfMore(cScore, ref worstPossibleScore);
            }

            var worstLikelihood = _lambdaModel.GetWorstLikelihood(worstPossibleScore);

            return new DecoyResult(hits, worstLikelihood);
        }
    }

    /// <summary>
    /// Holds the decoy coverages together with the likelihood derived from the largest decoy total
    /// area.
    /// </summary>
    public class DecoyResult
    {
        private readonly IEnumerable<FragmentCoverage> _fragmentCoverages;
        private readonly Quad _worstPossibleLambdaLikelihood;

        public DecoyResult(IEnumerable<FragmentCoverage> fragmentCoverages, Quad worstPossibleScore)
        {
            _fragmentCoverages = fragmentCoverages;
            _worstPossibleLambdaLikelihood = worstPossibleScore;
        }

        public IEnumerable<FragmentCoverage> FragmentCoverages => _fragmentCoverages;

        public Quad WorstPossibleLambdaLikelihood => _worstPossibleLambdaLikelihood;
    }
}
