/*
 * Adds C-scores to search hits by wrapping each target context before the child algorithm runs.
 * While hits arrive, the wrapper computes a likelihood for each one and adds it to a running
 * posterior-probability aggregate. There is one aggregate for forward hits and, when decoy scoring
 * is enabled, one aggregate per decoy trial. Removing a hit takes its likelihood back out of the
 * matching aggregate. Only after the child has finished does Run turn each hit's likelihood into a
 * posterior probability, one minus that probability, and a C-score, so every value is computed
 * against the complete aggregate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TopDown.MassSpectrometry;
using TopDown.Scoring.Lambda;
using TopDown.Tools;

namespace TopDown.Search;

public class CScoreAlgorithm : WrappingSearchAlgorithm, ISearchAlgorithm
{
    /// <summary>
    /// Keys under which this algorithm writes into hit.Scores; other algorithms read these names,
    /// so renaming them changes the output.
    /// </summary>
    public static string CScoreKey = "CScore";
    public static string LikelihoodKey = "LambdaLikelihood";
    public static string PosteriorProbabilityKey = "PosteriorProbability";
    public static string OneMinusPostProbKey = "OneMinusPosteriorProbability";

    private ILambdaModel _lambdaModel;
    /// <summary>
    /// When false, decoy hits get no likelihood and no C-score, because no decoy aggregates are
    /// created.
    /// </summary>
    private bool _calcDecoyCScore;

    public CScoreAlgorithm(ISearchAlgorithm childAlgorithm, ILambdaModel lambdaModel, bool calcDecoyCScore) :
        base(childAlgorithm)
    {
        _lambdaModel = lambdaModel;
        _calcDecoyCScore = calcDecoyCScore;
    }

    public void Run(ITargetSearchContextNew[] targetSearchContexts, bool runForward, int numDecoyTrials,
        ISearchRunnerParameters searchRunnerParameters, TopDown.ICoreInformationProvider coreInformationProvider,
        CancellationToken cancellationToken, IProgress<double> progress)
    {
        // Each input context is wrapped in its own TargetSearchContext, so every target has
        // separate aggregates.
        var cScoreTargetSearchContexts = targetSearchContexts.Select(t =>
            TargetSearchContext.Create(t, _lambdaModel, searchRunnerParameters, _calcDecoyCScore, numDecoyTrials)).ToArray();

        WrappedAlgorithm.Run(cScoreTargetSearchContexts, runForward, numDecoyTrials, searchRunnerParameters,
            coreInformationProvider, cancellationToken, progress);

        // Runs after the whole child search, because the posterior for one hit depends on the
        // likelihoods of all hits that remain in the aggregate.
        foreach (var cScoreTargetSearchContext in cScoreTargetSearchContexts)
        {
            cScoreTargetSearchContext.CalculateCScores(numDecoyTrials);
        }
    }

    /// <summary>
    /// Passes storage of hits to the original context and keeps the likelihood aggregates alongside
    /// it. It also serves as the lambda model's view of the target, supplying mass types, fragment
    /// count and ion types.
    /// </summary>
    private class TargetSearchContext : ITargetSearchContextNew, ILambdaModelTarget
    {
        private ITargetSearchContextNew _original;
        private ILambdaModel _lambdaModel;
        private IPosteriorProbabilityScore _posteriorProbabilityScore;
        private IPosteriorProbabilityScore[] _decoyPosteriorProbabilityScore;

        private ITolerance _fragmentTolerance;

        private TargetSearchContext(ITargetSearchContextNew original, ILambdaModel lambdaModel,
            IPosteriorProbabilityScore posteriorProbabilityScore, IPosteriorProbabilityScore[] decoyPosteriorProbabilityScore,
            ITolerance fragmentTolerance, IIonType[] nTerminalIonTypes, IIonType[] cTerminalIonTypes)
        {
            _original = original;
            _lambdaModel = lambdaModel;
            _posteriorProbabilityScore = posteriorProbabilityScore;
            _decoyPosteriorProbabilityScore = decoyPosteriorProbabilityScore;
            _fragmentTolerance = fragmentTolerance;
            NTerminalIonTypes = nTerminalIonTypes;
            CTerminalIonTypes = cTerminalIonTypes;
        }

        public static TargetSearchContext Create(ITargetSearchContextNew targetSearchContext,
            ILambdaModel lambdaModel, ISearchRunnerParameters searchRunnerParameters, bool calcDecoyCScore, int numDecoyTrials)
        {
            PosteriorProbabilityScore[] decoyPosteriorProbabilityScore = null;
            if (calcDecoyCScore)
            {
                // One aggregate per decoy trial, indexed by trial number; with 3 trials, indices 0
                // to 2 are valid in GetPosteriorProbabilityScore.
                decoyPosteriorProbabilityScore = new PosteriorProbabilityScore[numDecoyTrials];
                for (var i = 0; i < numDecoyTrials; i++)
                {
                    decoyPosteriorProbabilityScore[i] = new PosteriorProbabilityScore();
                }
            }

            // Ion types are split by terminus once at creation. An ion type whose terminus is
            // neither N nor C appears in neither array.
            var nTerminalIonTypes = targetSearchContext.TargetMatchInfo.IonTypes.Where(i => 
                i.Terminus == TopDownProteomics.Proteomics.Terminus.N).ToArray();
            var cTerminalIonTypes = targetSearchContext.TargetMatchInfo.IonTypes.Where(i =>
                i.Terminus == TopDownProteomics.Proteomics.Terminus.C).ToArray();

            return new TargetSearchContext(targetSearchContext, lambdaModel, new PosteriorProbabilityScore(),
                decoyPosteriorProbabilityScore, searchRunnerParameters.FragmentTolerance, nTerminalIonTypes, cTerminalIonTypes);
        }

        public IEnumerable<IHit> Hits { get { return _original.Hits; } }
        public IEnumerable<IHit>[] DecoyHits { get { return _original.DecoyHits; } }
        public ITargetMatchInfo TargetMatchInfo { get { return _original.TargetMatchInfo; } }
        public ITarget Target { get { return _original.Target; } }
        /// <summary>
        /// The `as` cast yields null when TargetMatchInfo is not an IMatcherTargetInfo, and reading
        /// the property then throws.
        /// </summary>
        public TopDownProteomics.Chemistry.MassType PrecursorMassType { get { return (TargetMatchInfo as IMatcherTargetInfo).PrecursorMassType; } }
        public TopDownProteomics.Chemistry.MassType FragmentMassType { get { return (TargetMatchInfo as IMatcherTargetInfo).FragmentMassType; } }
        public int ObservedFragmentCount { get { return TargetMatchInfo.Fragments.Count; } }
        public string FragmentationMethodId { get { return TargetMatchInfo.FragmentationMethodId; } }
        public IIonType[] NTerminalIonTypes { get; private set; }
        public IIonType[] CTerminalIonTypes { get; private set; }

        public void AddHit(IHit hit, bool isDecoy, int decoyTrial)
        {
            // The hit is stored first, and its likelihood is computed and added to the aggregate
            // only afterwards.
            _original.AddHit(hit, isDecoy, decoyTrial);

            var posteriorProbabilityScore = GetPosteriorProbabilityScore(isDecoy, decoyTrial);
            if (posteriorProbabilityScore != null)
            {
                // The likelihood covers residues 0 through Length - 1, which is the whole
                // proteoform. Decoy hits are skipped when no decoy aggregates exist.
                hit.Scores[LikelihoodKey] = _lambdaModel.CalculateAndAggregateLikelihood(this, hit, hit.Proteoform, 0, 
                    hit.Proteoform.Residues.Length - 1, _fragmentTolerance, posteriorProbabilityScore);
            }
        }

        public bool RemoveHit(IHit hit, bool isDecoy, int decoyTrial)
        {
            var posteriorProbabilityScore = GetPosteriorProbabilityScore(isDecoy, decoyTrial);
            if (posteriorProbabilityScore != null)
            {
                // Expects the likelihood that AddHit stored under LikelihoodKey, so the hit's
                // contribution is taken back out of the same aggregate it was added to.
                posteriorProbabilityScore.RemoveFromAggregate(hit.Scores[LikelihoodKey]);
            }

            return _original.RemoveHit(hit, isDecoy, decoyTrial);
        }

        private IPosteriorProbabilityScore GetPosteriorProbabilityScore(bool isDecoy, int decoyTrial)
        {
            // Forward hits always map to the single forward aggregate. Decoy hits map to null when
            // decoy C-scores are off; otherwise they map to the aggregate for their trial.
            return !isDecoy ? _posteriorProbabilityScore : _decoyPosteriorProbabilityScore == null ?
                null : _decoyPosteriorProbabilityScore[decoyTrial];
        }

        public void CalculateCScores(int numDecoyTrials)
        {
            foreach (var hit in Hits)
            {
                CalculateScores(hit, GetPosteriorProbabilityScore(isDecoy: false, decoyTrial: 0));
            }

            var decoyHits = DecoyHits;
            // Bounded by both the trial count and DecoyHits.Length, so a context with fewer decoy
            // lists than trials is still handled.
            for (var i = 0; i < numDecoyTrials && i < decoyHits.Length; i++)
            {
                foreach (var decoyHit in decoyHits[i])
                {
                    CalculateScores(decoyHit, GetPosteriorProbabilityScore(isDecoy: true, i));
                }
            }
        }

        private void CalculateScores(IHit hit, IPosteriorProbabilityScore posteriorProbabilityScore)
        {
            if (posteriorProbabilityScore != null)
            {
                var hitData = hit.Scores[CScoreAlgorithm.LikelihoodKey];
                // Posterior and one-minus values come from the finished aggregate. The C-score is
                // then derived from the one-minus value just written, so these three writes must
                // stay in this order.
                hit.Scores[CScoreAlgorithm.PosteriorProbabilityKey] = posteriorProbabilityScore.ComputePostProbability(hitData);
                hit.Scores[CScoreAlgorithm.OneMinusPostProbKey] = posteriorProbabilityScore.ComputeOneMinusPostProb(hitData);
                hit.Scores[CScoreAlgorithm.CScoreKey] = _lambdaModel.CalculateCScore(hit.Scores[CScoreAlgorithm.OneMinusPostProbKey]);
            }
        }
    }
}
