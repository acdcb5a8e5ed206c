/*
 * Turns each hit's p-score into an E-value by multiplying it by the total number of candidates
 * searched. The total is summed from TotalSearchSpaceIncreasedMessage messages, which are only
 * counted after SearchStarting registers for them, so SearchStarting must run before Run or every
 * E-value is multiplied by 0. Run wraps each target context in a pass-through TargetSearchContext,
 * lets the wrapped algorithm fill it, and then writes the E-value onto every target and decoy hit.
 * Those hit objects belong to the original context, so the scores are visible there as well.
 */
using Quadruple;
using System.Linq;
using TopDown.Messaging;
using System.Collections.Generic;
using TopDown.Tools;
using System.Threading;
using System;

namespace TopDown.Search
{
    public class EValueAlgorithm : WrappingSearchAlgorithm, ISearchAlgorithm
    {
        public static string EValueKey = "EValue";

        private const double BiomarkerCorrection = 1000;

        /// <summary>
        /// Sum of CandidatesFound over every message received since registration. Run and
        /// CalculateEValue both read whatever has accumulated by the time they are called.
        /// </summary>
        private int _totalNumCandidates;
        private bool _subsequenceSearch;

        public EValueAlgorithm(ISearchAlgorithm childAlgorithm, bool subsequenceSearch = false) : base(childAlgorithm)
        {
            _totalNumCandidates = 0;
            _subsequenceSearch = subsequenceSearch;
        }

        public override void SearchStarting(IMessenger messenger)
        {
            base.SearchStarting(messenger);

            messenger.Register<TotalSearchSpaceIncreasedMessage>(this, x =>
            {
                _totalNumCandidates += x.CandidatesFound;
            });
        }

        public void Run(ITargetSearchContextNew[] targetSearchContexts, bool runForward, int numDecoyTrials, ISearchRunnerParameters searchRunnerParameters, ICoreInformationProvider coreInformationProvider, CancellationToken cancellationToken, IProgress<double> progress)
        {
            var searchContexts = targetSearchContexts.Select(t => new TargetSearchContext(t, _subsequenceSearch)).ToArray();
            WrappedAlgorithm.Run(searchContexts, runForward, numDecoyTrials, searchRunnerParameters, coreInformationProvider, cancellationToken, progress);

            foreach (var searchContext in searchContexts)
            {
                // The candidate total used here is the value reached once the wrapped run has
                // returned, and the same total is used for every context.
                searchContext.CalculateEValues(_totalNumCandidates);
            }
        }

        public Quad CalculateEValue(IHit hit)
        {
            return TargetSearchContext.CalculateEValue(hit, _totalNumCandidates);
        }

        private class TargetSearchContext : ITargetSearchContextNew
        {
            private ITargetSearchContextNew _original;
            private bool _subsequenceSearch;

            public TargetSearchContext(ITargetSearchContextNew original, bool subsequenceSearch)
            {
                _original = original;
                _subsequenceSearch = subsequenceSearch;
            }

            public IEnumerable<IHit> Hits => _original.Hits;
            public IEnumerable<IHit>[] DecoyHits => _original.DecoyHits;
            public ITargetMatchInfo TargetMatchInfo => _original.TargetMatchInfo;
            public ITarget Target => _original.Target;

            public void AddHit(IHit hit, bool isDecoy, int decoyTrial)
            {
                _original.AddHit(hit, isDecoy, decoyTrial);
            }

            public bool RemoveHit(IHit hit, bool isDecoy, int decoyTrial)
            {
                return _original.RemoveHit(hit, isDecoy, decoyTrial);
            }

            public void CalculateEValues(int numberOfCandidates)
            {
                foreach (var hit in Hits.Concat(DecoyHits.SelectMany(x => x)))
                {
                    // This reads PScoreAlgorithm.PScoreKey, so each hit must already carry a
                    // p-score in Scores before this point.
                    hit.Scores[EValueKey] = CalculateEValue(hit, numberOfCandidates);

                    if (_subsequenceSearch)
                    {
                        // Subsequence searches scale the E-value up by 1000. For example, a
                        // p-score of 1e-6 with 50,000 candidates gives 0.05, and 50 after the
                        // correction.
                        hit.Scores[EValueKey] *= (Quad)BiomarkerCorrection;
                    }
                }
            }

            /// <summary>
            /// This method is shared by the per-context pass and the public CalculateEValue. It
            /// applies no subsequence factor, so the public method returns the uncorrected value.
            /// </summary>
            public static Quad CalculateEValue(IHit hit, int numberOfCandidates)
            {
                return hit.Scores[PScoreAlgorithm.PScoreKey] * (Quad)numberOfCandidates;
            }
        }
    }
}
