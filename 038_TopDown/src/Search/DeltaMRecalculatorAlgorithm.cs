/*
 * Replaces each hit, as it is added, with a delta-m recalculated version before passing it to the
 * original context. Hits that the recalculator returns as null are dropped. When a hit already
 * carries a PScore, the recalculated hit gets that PScore plus, if a PScore algorithm is
 * configured, a delta-m adjusted PScore under its own key. The nested ScoreReplacerAlgorithm is a
 * separate wrapper: after its child runs, it moves that adjusted score into the PScore slot of
 * forward hits and recomputes their E-values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace TopDown.Search;

public class DeltaMRecalculatorAlgorithm : WrappingSearchAlgorithm, ISearchAlgorithm
{
    /// <summary>
    /// Temporary key that holds the adjusted PScore until ScoreReplacerAlgorithm moves it into
    /// PScoreKey and deletes it.
    /// </summary>
    public static string DeltaMAdjustedPScoreKey = "DeltaMAdjustedPScore";

    private class TargetSearchContext : ITargetSearchContextNew
    {
        private ITargetSearchContextNew _original;
        private DeltaMHitRecalculator _deltaMHitRecalculator;
        private PScoreAlgorithm _pScoreAlgorithm;

        public TargetSearchContext(ITargetSearchContextNew original, DeltaMHitRecalculator deltaMHitRecalculator,
            PScoreAlgorithm pScoreAlgorithm)
        {
            _original = original;
            _deltaMHitRecalculator = deltaMHitRecalculator;
            _pScoreAlgorithm = pScoreAlgorithm;
        }

        public ITarget Target { get { return _original.Target; } }
        public IEnumerable<IHit> Hits { get { return _original.Hits; } }
        public IEnumerable<IHit>[] DecoyHits { get { return _original.DecoyHits; } }
        public ITargetMatchInfo TargetMatchInfo { get { return _original.TargetMatchInfo; } }

        public void AddHit(IHit hit, bool isDecoy, int decoyTrial)
        {
            // A null result means the recalculator rejected the hit, and it is then never added to
            // the original context.
            var recalcHit = _deltaMHitRecalculator.Recalculate(hit);
            if (recalcHit != null)
            {
                if (hit.Scores.ContainsKey(PScoreAlgorithm.PScoreKey))
                {
                    // The original PScore is copied onto the new hit so that both the old and the
                    // adjusted score are present on it.
                    recalcHit.Scores[PScoreAlgorithm.PScoreKey] = hit.Scores[PScoreAlgorithm.PScoreKey];
                    if (_pScoreAlgorithm != null)
                    {
                        // The PScore is recomputed for the recalculated hit against this wrapper,
                        // which exposes the same target and match info as the original.
                        var hitPScore = _pScoreAlgorithm.CalcPScore(this, recalcHit);
                        recalcHit.Scores[DeltaMAdjustedPScoreKey] = hitPScore;
                    }
                }

                _original.AddHit(recalcHit, isDecoy, decoyTrial);
            }
        }

        public bool RemoveHit(IHit hit, bool isDecoy, int decoyTrial)
        {
            // Removal passes through unchanged, with no recalculation.
            return _original.RemoveHit(hit, isDecoy, decoyTrial);
        }
    }

    /// <summary>
    /// Must wrap an algorithm whose hits carry the adjusted key, for example one that contains
    /// DeltaMRecalculatorAlgorithm. Only forward hits are visited; decoy hits keep their scores as
    /// they are.
    /// </summary>
    public class ScoreReplacerAlgorithm : WrappingSearchAlgorithm, ISearchAlgorithm
    {
        private EValueAlgorithm _eValueAlgorithm;

        public ScoreReplacerAlgorithm(ISearchAlgorithm childAlgorithm, EValueAlgorithm eValueAlgorithm) :
            base(childAlgorithm)
        {
            _eValueAlgorithm = eValueAlgorithm;
        }

        public void Run(ITargetSearchContextNew[] targetSearchContexts, bool runForward, int numDecoyTrials,
            ISearchRunnerParameters searchRunnerParameters, TopDown.ICoreInformationProvider coreInformationProvider,
            CancellationToken cancellationToken, IProgress<double> progress)
        {
            WrappedAlgorithm.Run(targetSearchContexts, runForward, numDecoyTrials, searchRunnerParameters,
                coreInformationProvider, cancellationToken, progress);

            foreach (var targetSearchContext in targetSearchContexts)
            {
                foreach (var hit in targetSearchContext.Hits)
                {
                    if (hit.Scores.ContainsKey(DeltaMAdjustedPScoreKey))
                    {
                        // The adjusted score becomes the PScore and the temporary key is removed.
                        // The E-value is recomputed afterwards so it reflects the new PScore.
                        hit.Scores[PScoreAlgorithm.PScoreKey] = hit.Scores[DeltaMAdjustedPScoreKey];
                        hit.Scores.Remove(DeltaMAdjustedPScoreKey);
                        hit.Scores[EValueAlgorithm.EValueKey] = _eValueAlgorithm.CalculateEValue(hit);
                    }
                }
            }
        }
    }

    private PScoreAlgorithm _pScoreAlgorithm;
    private int _minDeltaMFragments;
    private bool _removeWorseDeltaMHits;

    public DeltaMRecalculatorAlgorithm(ISearchAlgorithm childAlgorithm, PScoreAlgorithm pScoreAlgorithm,
        int minDeltaMFragments, bool removeWorseDeltaMHits):
        base(childAlgorithm)
    {
        _pScoreAlgorithm = pScoreAlgorithm;
        _minDeltaMFragments = minDeltaMFragments;
        _removeWorseDeltaMHits = removeWorseDeltaMHits;
    }

    public void Run(ITargetSearchContextNew[] targetSearchContexts, bool runForward, int numDecoyTrials,
        ISearchRunnerParameters searchRunnerParameters, TopDown.ICoreInformationProvider coreInformationProvider,
        CancellationToken cancellationToken, IProgress<double> progress)
    {
        // One recalculator is built per Run and shared by every target context created below.
        var deltaMHitRecalculator = new DeltaMHitRecalculator(_minDeltaMFragments, _removeWorseDeltaMHits);
        var searchContextsDeltaMAdjusted = targetSearchContexts.Select(t =>
            new TargetSearchContext(t, deltaMHitRecalculator, _pScoreAlgorithm)).ToArray();

        WrappedAlgorithm.Run(searchContextsDeltaMAdjusted, runForward, numDecoyTrials,
            searchRunnerParameters, coreInformationProvider, cancellationToken, progress);
    }
}
