using System.Collections.Generic;
using System.Linq;
using TopDown.InstrumentData;
using TopDown.Results;
using TopDown.Scoring.Lambda;
using TopDown.Tools;

namespace TopDown.Search
{
    /// <summary>
    /// The form in which the older search runner calls ProteoformMatcher.Match: a residue range of
    /// the candidate, the stored precursor masses and the Lambda model, giving a fragment coverage
    /// whose one hit carries its P-score (and, with a model, its Lambda likelihood).
    /// </summary>
    public static class ProteoformMatcherExtensions
    {
        public static FragmentCoverage Match(this ProteoformMatcher proteoformMatcher, MatcherTargetInfo targetInfo, ICandidateProteoform candidate,
            int leftIndex, int rightIndex, ICollection<INeutralMassSummary> precursors, ITolerance fragmentTolerance, ILambdaModel lambdaModel, bool isBiomarker = false)
        {
            return proteoformMatcher.Match(targetInfo, candidate, leftIndex, rightIndex, precursors?.Select(InferredMassFromSummary.Create).ToList(), fragmentTolerance, lambdaModel, isBiomarker);
        }

        /// <summary>
        /// As above, with the precursors as the matcher holds them.
        /// </summary>
        public static FragmentCoverage Match(this ProteoformMatcher proteoformMatcher, MatcherTargetInfo targetInfo, ICandidateProteoform candidate,
            int leftIndex, int rightIndex, IList<SpectralProcessing.IInferredNeutralMass> precursors, ITolerance fragmentTolerance, ILambdaModel lambdaModel, bool isBiomarker = false)
        {
            // A range shorter than the candidate is matched as a sub-proteoform of that range.
            var proteoform = leftIndex == 0 && rightIndex == candidate.Residues.Length - 1
                ? candidate
                : new SubCandidateProteoform(candidate, leftIndex, rightIndex,
                    ProteomicsUtilityExtended.GetProteoformMassFromAminoAcids(candidate.Residues, proteoformMatcher.CoreInformationProvider, leftIndex, rightIndex));

            var hit = (Hit)proteoformMatcher.Match(targetInfo, proteoform, precursors, isBiomarker, false);

            var fragmentCoverage = new FragmentCoverage();
            if (hit.MatchedTheoreticalFragments != null)
            {
                fragmentCoverage.AddMatchingTheoreticalFragments(hit.MatchedTheoreticalFragments.Cast<MatchedTheoreticalFragment>());
            }
            fragmentCoverage.NTerminalIons = hit.NTerminalIonsCount;
            fragmentCoverage.CTerminalIons = hit.CTerminalIonsCount;
            fragmentCoverage.MatchingPrecursor = InferredMassFromSummary.GetSummary(hit.MatchingPrecursor);
            fragmentCoverage.Hits.Add(hit);
            hit.FragmentCoverage = fragmentCoverage;

            // The P-score depends only on the number of matched theoretical ions.
            hit.ProbabilityScore = targetInfo.PScore.Calculate(hit.MatchedTheoreticalFragmentsCount);

            if (lambdaModel != null && targetInfo.PosteriorProbabilityScore != null)
            {
                // The model scores whole proteoforms, so a range is scored as its sub-proteoform.
                var likelihood = lambdaModel.CalculateAndAggregateLikelihood(targetInfo, hit, proteoform, 0, proteoform.Residues.Length - 1, fragmentTolerance, targetInfo.PosteriorProbabilityScore);
                hit.LikelihoodQuad = likelihood;
                // -log10 of the likelihood, so a likelihood of 1e-5 gives 5.
                hit.LambdaLikelihoodScore = -MathUtility.Log(likelihood, 10);
            }

            return fragmentCoverage;
        }
    }
}
