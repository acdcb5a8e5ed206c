/*
 * Filters hits as they are added: a wrapper around each target context passes a hit on only if a
 * delta-m redundancy checker does not flag it. Each target gets its own checker, built from the
 * shared tolerance and that target's precursor mass type. Removals go through the same check, so a
 * hit that the checker flags is not removed from the original context and the call returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace TopDown.Search;

public class DeltaMRedundantHitRemoverAlgorithm : WrappingSearchAlgorithm, ISearchAlgorithm
{
    private class TargetSearchContext : ITargetSearchContextNew
    {
        private ITargetSearchContextNew _original;
        private DeltaMHitRedundancyChecker _deltaMHitRedundancyChecker;

        public TargetSearchContext(ITargetSearchContextNew original, TopDown.ITolerance tolerance)
        {
            _original = original;
            // TargetMatchInfo reads through _original, so _original must be assigned before this
            // line. The cast throws if the match info is not an IMatcherTargetInfo.
            _deltaMHitRedundancyChecker = new DeltaMHitRedundancyChecker(tolerance,
                ((IMatcherTargetInfo)TargetMatchInfo).PrecursorMassType);
        }

        public ITarget Target { get { return _original.Target; } }
        public IEnumerable<IHit> Hits { get { return _original.Hits; } }
        public IEnumerable<IHit>[] DecoyHits { get { return _original.DecoyHits; } }
        public ITargetMatchInfo TargetMatchInfo { get { return _original.TargetMatchInfo; } }

        public void AddHit(IHit hit, bool isDecoy, int decoyTrial)
        {
            if (!_deltaMHitRedundancyChecker.IsHitRedundant(hit))
            {
                _original.AddHit(hit, isDecoy, decoyTrial);
            }
        }

        public bool RemoveHit(IHit hit, bool isDecoy, int decoyTrial)
        {
            // A hit flagged as redundant is not passed to the original context's removal, and
            // false is returned instead.
            return !_deltaMHitRedundancyChecker.IsHitRedundant(hit) ?
                _original.RemoveHit(hit, isDecoy, decoyTrial) : false;
        }
    }

    private TopDown.ITolerance _tolerance;

    public DeltaMRedundantHitRemoverAlgorithm(ISearchAlgorithm wrappedAlgorithm, TopDown.ITolerance tolerance) :
        base(wrappedAlgorithm)
    {
        _tolerance = tolerance;
    }

    public void Run(ITargetSearchContextNew[] targetSearchContexts, bool runForward, int numDecoyTrials,
        ISearchRunnerParameters searchRunnerParameters, TopDown.ICoreInformationProvider coreInformationProvider,
        CancellationToken cancellationToken, IProgress<double> progress)
    {
        // One wrapper, and so one checker, is created per target, so redundancy is judged only
        // among hits of the same target.
        var deltaMRedundantRemovedHitsContexts = targetSearchContexts.Select(t =>
            new TargetSearchContext(t, _tolerance)).ToArray();

        WrappedAlgorithm.Run(deltaMRedundantRemovedHitsContexts, runForward, numDecoyTrials, searchRunnerParameters,
            coreInformationProvider, cancellationToken, progress);
    }
}
