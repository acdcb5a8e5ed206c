/*
 * Adds a fragment-propensity score to every hit after the wrapped search has run. For each hit,
 * target and decoy alike, it multiplies the cleavage likelihoods of the matched fragments on the
 * real sequence and divides that product by the geometric mean of the same product over decoy
 * sequences. The ratio is stored in the hit's scores under the subclass key. Subclasses supply the
 * decoys and may change how a propensity is read.
 */
using System;
using TopDown.MassSpectrometry;
using TopDown.Search.ModLocalizer;
using TopDown.Scoring.Lambda;
using TopDown.Tools;
using System.Linq;
using TopDownProteomics.Biochemistry;
using System.Threading;
using TopDown.Results;
using IIonType = TopDown.MassSpectrometry.IIonType;

namespace TopDown.Search.Scoring
{
    public abstract class NativeFPSAlgorithm : WrappingSearchAlgorithm, ISearchAlgorithm
    {
        protected ICleavageLikelihoods _cleavageLikelihoods;
        protected int _decoyTrials;
        protected abstract string ScoreKey { get; }
        protected abstract Span<IResidue> GetDecoySequence(Span<IResidue> sequence);

        /// <summary>
        /// Floor for propensities: any value below half of this is raised to half before it enters
        /// the product.
        /// </summary>
        private double _minLikelihood = 0.0908030375;

        protected NativeFPSAlgorithm(ISearchAlgorithm wrappedAlgorithm, ICleavageLikelihoods cleavageLikelihoods, int decoyTrials) : base(wrappedAlgorithm)
        {
            _cleavageLikelihoods = cleavageLikelihoods;
            _decoyTrials = decoyTrials;
        }

        public void Run(ITargetSearchContextNew[] targetSearchContexts, bool runForward, int decoyTrials, ISearchRunnerParameters searchRunnerParameters, ICoreInformationProvider coreInformationProvider, CancellationToken cancellationToken, IProgress<double> progress)
        {
            WrappedAlgorithm.Run(targetSearchContexts, runForward, decoyTrials, searchRunnerParameters, coreInformationProvider, cancellationToken, progress);
            foreach (var targetSearchContextNew in targetSearchContexts)
            {
                CalculateScores(targetSearchContextNew);
            }
        }

        private void CalculateScores(ITargetSearchContextNew targetSearchContextNew)
        {
            foreach (var hit in targetSearchContextNew.Hits)
            {
                CalculateScore(hit, targetSearchContextNew.TargetMatchInfo.FragmentationMethodId);
            }
            foreach (var hit in targetSearchContextNew.DecoyHits.SelectMany(x => x))
            {
                CalculateScore(hit, targetSearchContextNew.TargetMatchInfo.FragmentationMethodId);
            }
        }

        private void CalculateScore(IHit hit, string fragmentationMethod)
        {
            var span = hit.Proteoform.Residues.Span;
            var strictScrore = CalculateScore(hit, fragmentationMethod, span, false);

            // Each trial multiplies in score^(1/n), which gives the geometric mean: two trials
            // scoring 0.04 and 0.01 give 0.2 × 0.1 = 0.02. With zero trials the loop is skipped,
            // and the stored score is the real-sequence product divided by 1.
            var decoyScore = 1.0;
            for (int i = 0; i < _decoyTrials; ++i)
            {
                var decoy = GetDecoySequence(span);
                var score = CalculateScore(hit, fragmentationMethod, decoy, true);
                decoyScore *= Math.Pow(score, 1.0 / _decoyTrials);
            }

            hit.Scores[ScoreKey] = strictScrore / decoyScore;
        }

        private double CalculateScore(IHit hit, string fragmentationMethod, Span<IResidue> sequence, bool decoy)
        {
            // A hit with no matched fragments scores 1.0 on both sides, so its ratio is 1.
            double score = 1.0;
            if (hit.MatchedTheoreticalFragments != null && hit.MatchedTheoreticalFragmentsCount > 0)
            {
                foreach (IMatchedTheoreticalFragment match in hit.MatchedTheoreticalFragments)
                {
                    double fragmentPropesity = GetFragmentPropensity(sequence, fragmentationMethod, match.IonType, match.CleavageSiteIndex, decoy);
                    if (fragmentPropesity < _minLikelihood / 2)
                    {
                        fragmentPropesity = _minLikelihood / 2;
                    }
                    // Each factor is also scaled down by 10,000 before it is multiplied in.
                    score *= fragmentPropesity / 100.0 / 100.0;
                }
            }
            return score;
        }

        protected virtual double GetFragmentPropensity(Span<IResidue> sequence, string fragmentationMethod, IIonType ionType, int index, bool decoy)
        {
            // Reads the residues on both sides of the cleavage site, so index must lie between 1
            // and the sequence length minus 1.
            return _cleavageLikelihoods.GetCleavageLikelihood(sequence[index - 1], sequence[index], ionType, fragmentationMethod);
        }
    }
}
