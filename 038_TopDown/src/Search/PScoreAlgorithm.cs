/*
 * Adds a PScore to each hit that a wrapped search algorithm produces. Run replaces every target
 * search context with a private wrapper, and the wrapper builds one PScore for its context up
 * front. That PScore comes from the context's fragment count, its ion-type count and a tolerance
 * taken at a chosen fragment mass. The child algorithm then runs on the wrappers, and each hit it
 * adds is scored and stored under PScoreKey before it reaches the real context. CalcPScore gives a
 * value for a single hit outside a search and builds a fresh PScore each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Quadruple;
using TopDown.Scoring;
using TopDown.Tools;

namespace TopDown.Search
{
    public class PScoreAlgorithm : WrappingSearchAlgorithm, ISearchAlgorithm
    {
        /// <summary>
        /// PScoreInternalsAlgorithm uses the same key string, so a hit passed through both keeps
        /// whichever score was written last.
        /// </summary>
        public static string PScoreKey = "PScore";
        private ITolerance _fragmentTolerance;
        private bool _deltaM;
        private bool _useAverageFragmentMass;

        public PScoreAlgorithm(ISearchAlgorithm childAlgorithm, ITolerance fragmentTolerance, bool deltaM, bool useAverageFragmentMass) : 
            base(childAlgorithm)
        {
            _fragmentTolerance = fragmentTolerance;
            _deltaM = deltaM;
            _useAverageFragmentMass = useAverageFragmentMass;
        }

        public void Run(ITargetSearchContextNew[] targetSearchContexts, bool runForward, int numDecoyTrials, ISearchRunnerParameters searchRunnerParameters, ICoreInformationProvider coreInformationProvider,
            CancellationToken cancellationToken, IProgress<double> progress)
        {
            // The child receives the wrappers rather than the caller's contexts, so every AddHit
            // the child makes passes through the scoring wrapper; each PScore is built once here
            // and reused for all hits of that context.
            var inputTargetSearchContexts = targetSearchContexts.Select(t => TargetSearchContext.Create(t, _fragmentTolerance, _deltaM, _useAverageFragmentMass)).ToArray();
            
            WrappedAlgorithm.Run(inputTargetSearchContexts, runForward, numDecoyTrials, searchRunnerParameters, coreInformationProvider, cancellationToken, progress);
        }

        /// <summary>
        /// Builds the PScore again from the context with the same tolerance and mass option as the
        /// wrappers, at the cost of one pass over the fragments per call.
        /// </summary>
        public double CalcPScore(ITargetSearchContextNew targetSearchContextNew, IHit hit)
        {
            var pScore = TargetSearchContext.GetPScore(targetSearchContextNew, _fragmentTolerance, _useAverageFragmentMass);
            double pScoreValue = pScore.Calculate(hit.MatchedTheoreticalFragmentsCount, hit.IsDeltaM);

            return pScoreValue;
        }

        private class TargetSearchContext : ITargetSearchContextNew
        {
            private ITargetSearchContextNew _original;
            private PScore _pScore;

            public IEnumerable<IHit> Hits => _original.Hits;

            public IEnumerable<IHit>[] DecoyHits => _original.DecoyHits;

            public ITargetMatchInfo TargetMatchInfo => _original.TargetMatchInfo;

            public ITarget Target => _original.Target;

            private TargetSearchContext(ITargetSearchContextNew original, PScore pScore)
            {
                _original = original;
                _pScore = pScore;
            }

            public static TargetSearchContext Create(ITargetSearchContextNew targetSearchContext, ITolerance fragmentTolerance, bool deltaM, bool useAverageFragmentMass)
            {
                var pScore = TargetSearchContext.GetPScore(targetSearchContext, fragmentTolerance, useAverageFragmentMass);

                return new TargetSearchContext(targetSearchContext, pScore);
            }

            /// <summary>
            /// The tolerance is read at a single mass: with fragments of 1000, 2000 and 3000, the
            /// average option uses 2000 and the other option uses 3000.
            /// </summary>
            public static PScore GetPScore(ITargetSearchContextNew targetSearchContext, ITolerance fragmentTolerance, bool useAverageFragmentMass)
            {
                double maxFragmentMass;

                if (useAverageFragmentMass)
                {
                    // The tolerance is evaluated at either the average or the largest fragment
                    // mass. An empty fragment list yields a mass of zero.
                    maxFragmentMass = targetSearchContext.TargetMatchInfo.Fragments.Select(f => f.Mass).DefaultIfEmpty().Average();
                }
                else
                {
                    maxFragmentMass = targetSearchContext.TargetMatchInfo.Fragments.Select(f => f.Mass).DefaultIfEmpty().Max();
                }

                return new PScore(targetSearchContext.TargetMatchInfo.Fragments.Count, fragmentTolerance.GetTolerance(maxFragmentMass), targetSearchContext.TargetMatchInfo.IonTypes.Count);
            }

            public void AddHit(IHit hit, bool isDecoy, int decoyTrial)
            {
                // The score is written before the hit is forwarded, so the wrapped context already
                // finds it in Scores when it receives the hit.
                hit.Scores[PScoreAlgorithm.PScoreKey] = _pScore.Calculate(hit.MatchedTheoreticalFragmentsCount, hit.IsDeltaM);
                _original.AddHit(hit, isDecoy, decoyTrial);
            }

            public double CalculatePScore(IHit hit)
            {
                return _pScore.Calculate(hit.MatchedTheoreticalFragmentsCount, hit.IsDeltaM);
            }

            public bool RemoveHit(IHit hit, bool isDecoy, int decoyTrial)
            {
                return _original.RemoveHit(hit, isDecoy, decoyTrial);
            }
        }
    }
}
