/*
 * Makes a wrapped search algorithm keep at least a minimum number of hits per target before
 * handing them back. Run wraps each target context in a private context that holds its own
 * collections, all sized by the same hit count. It runs the wrapped algorithm against those
 * contexts, then copies every kept target and decoy hit into the original contexts. The originals
 * receive hits only after the wrapped run returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TopDown.Collections;

namespace TopDown.Search
{
    public class MinimumHitCountAlgorithm : WrappingSearchAlgorithm, ISearchAlgorithm
    {
        private int _minimumHitCount;

        public MinimumHitCountAlgorithm(ISearchAlgorithm wrappedAlgorithm, int minimumHitCount = 10) : base(wrappedAlgorithm)
        {
            _minimumHitCount = minimumHitCount;
        }

        public void Run(ITargetSearchContextNew[] targetSearchContexts, bool runForward, int numDecoyTrials, ISearchRunnerParameters searchRunnerParameters, ICoreInformationProvider coreInformationProvider, CancellationToken cancellationToken, IProgress<double> progress)
        {
            // The larger value wins. With the default of 10 and MaximumNumberOfHits of 3, each
            // collection is sized 10. With 25, it is sized 25.
            var numberHits = Math.Max(_minimumHitCount, searchRunnerParameters.MaximumNumberOfHits);
            var tempContexts =
                targetSearchContexts.Select(t => (ITargetSearchContextNew)new TargetSearchContext(t, numberHits, numDecoyTrials)).ToArray();

            // The wrapped algorithm sees only the temporary contexts, so none of its AddHit or
            // RemoveHit calls reach the originals during the run.
            WrappedAlgorithm.Run(tempContexts, runForward, numDecoyTrials, searchRunnerParameters, coreInformationProvider,
                cancellationToken, progress);
            
            // Copying happens only after Run returns. If Run throws, for example on cancellation,
            // no hits reach the original contexts.
            foreach (var temp in tempContexts)
            {
                ((TargetSearchContext)temp).AddAllHitsToWrapped();
            }
        }

        private class TargetSearchContext : ITargetSearchContextNew
        {
            private ITargetSearchContextNew _original;
            private IBestNCollection<HitKey, IHit> _hits;
            private IBestNCollection<HitKey, IHit>[] _decoyHits;

            public TargetSearchContext(ITargetSearchContextNew original, int maxHitsPerTarget, int numDecoyTrials)
            {
                _original = original;
                _hits = new LowestNCollection<HitKey, IHit>(maxHitsPerTarget);
                // There is one decoy collection per trial, so a decoyTrial outside 0 to
                // numDecoyTrials-1 makes GetHitCollection throw IndexOutOfRangeException.
                _decoyHits = new LowestNCollection<HitKey, IHit>[numDecoyTrials];

                for (int i = 0; i < numDecoyTrials; i++)
                {
                    _decoyHits[i] = new LowestNCollection<HitKey, IHit>(maxHitsPerTarget);
                }
            }

            public ITarget Target => _original.Target;
            public IEnumerable<IHit> Hits => _hits;

            public IEnumerable<IHit>[] DecoyHits
            {
                get
                {
                    return _decoyHits;
                }
            }
            
            public ITargetMatchInfo TargetMatchInfo => _original.TargetMatchInfo;

            public void AddHit(IHit hit, bool isDecoy, int decoyTrial)
            {
                GetHitCollection(isDecoy, decoyTrial).Add(GetKey(hit), hit);
            }

            public bool RemoveHit(IHit hit, bool isDecoy, int decoyTrial)
            {
                // Removal looks up the hit itself. Unlike AddHit, it builds no HitKey.
                return GetHitCollection(isDecoy, decoyTrial).Remove(hit);
            }

            private IBestNCollection<HitKey, IHit> GetHitCollection(bool isDecoy, int decoyTrial)
            {
                if (!isDecoy) return _hits;
                return _decoyHits[decoyTrial];
            }

            private HitKey GetKey(IHit hit)
            {
                return HitKey.CreateFromHit(hit);
            }

            /// <summary>
            /// Target hits are passed with trial 0, which GetHitCollection ignores for non-decoys.
            /// Decoy hits keep their trial index i.
            /// </summary>
            public void AddAllHitsToWrapped()
            {
                foreach (var hit in Hits)
                {
                    _original.AddHit(hit, false, 0);
                }

                for (int i = 0; i < DecoyHits.Length; i++)
                {
                    foreach (var hit in DecoyHits[i])
                    {
                        _original.AddHit(hit, isDecoy: true, i);
                    }
                }
            }
        }
    }
}
