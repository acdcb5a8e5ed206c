/*
 * Scores hits with a PScoreInternals model as a wrapped search algorithm adds them. Run swaps each
 * target search context for a private wrapper, then runs the child on the wrappers. Each wrapper
 * holds a PScoreInternals built from its context's fragment masses and the fragment tolerance.
 * Each hit the child adds is forwarded to the real context and then given a score under PScoreKey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Quadruple;
using TopDownProteomics.Chemistry;
using TopDown.Scoring;
using TopDown.Tools;

namespace TopDown.Search
{
    public class PScoreInternalsAlgorithm : WrappingSearchAlgorithm, ISearchAlgorithm
    {
        public static string PScoreKey = "PScore";
        private ITolerance _fragmentTolerance;

        public PScoreInternalsAlgorithm(ISearchAlgorithm childAlgorithm, ITolerance fragmentTolerance) :
            base(childAlgorithm)
        {
            _fragmentTolerance = fragmentTolerance;
        }

        public void Run(ITargetSearchContextNew[] targetSearchContexts, bool runForward, int numDecoyTrials, ISearchRunnerParameters searchRunnerParameters, ICoreInformationProvider coreInformationProvider,
            CancellationToken cancellationToken, IProgress<double> progress)
        {
            var inputTargetSearchContexts = targetSearchContexts.Select(t => TargetSearchContext.Create(t, _fragmentTolerance)).ToArray();

            WrappedAlgorithm.Run(inputTargetSearchContexts, runForward, numDecoyTrials, searchRunnerParameters, coreInformationProvider, cancellationToken, progress);
        }

        private class TargetSearchContext : ITargetSearchContextNew
        {
            private ITargetSearchContextNew _original;
            private PScoreInternals _pScore;

            public IEnumerable<IHit> Hits => _original.Hits;

            public IEnumerable<IHit>[] DecoyHits => _original.DecoyHits;

            public ITargetMatchInfo TargetMatchInfo => _original.TargetMatchInfo;

            public ITarget Target => _original.Target;

            private TargetSearchContext(ITargetSearchContextNew original, PScoreInternals pScore)
            {
                _original = original;
                _pScore = pScore;
            }

            public static TargetSearchContext Create(ITargetSearchContextNew targetSearchContext, ITolerance fragmentTolerance)
            {
                // Built once per context from all of its fragment masses, then reused for every
                // hit added to that context.
                var pScore = new PScoreInternals(targetSearchContext.TargetMatchInfo.Fragments.Select(f => f.Mass), fragmentTolerance);
                return new TargetSearchContext(targetSearchContext, pScore);
            }

            public void AddHit(IHit hit, bool isDecoy, int decoyTrial)
            {
                _original.AddHit(hit, isDecoy, decoyTrial);
                // The score is written after forwarding, so the wrapped context receives the hit
                // without it. The proteoform mass uses the matching precursor's mass type, or
                // monoisotopic when the hit has no matching precursor, and the residue count is
                // passed alongside it.
                hit.Scores[PScoreInternalsAlgorithm.PScoreKey] = _pScore.Calculate(hit.MatchedTheoreticalFragmentsCount, hit.IsDeltaM, hit.Proteoform.GetMass(hit.MatchingPrecursor?.MassType ?? MassType.Monoisotopic), hit.Proteoform.Residues.Length);
            }

            public bool RemoveHit(IHit hit, bool isDecoy, int decoyTrial)
            {
                return _original.RemoveHit(hit, isDecoy, decoyTrial);
            }
        }
    }
}
