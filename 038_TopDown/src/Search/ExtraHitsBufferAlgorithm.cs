/*
 * Lets the wrapped algorithm keep more hits per target than will finally be reported, then
 * forwards only a limited number of them to the real context. Run picks the buffer size as the
 * largest of the buffer count, the run parameters' MaximumNumberOfHits and the number to report.
 * It wraps each context so that hits added or removed during the search go into per-target buffers
 * instead of the original. After the wrapped run returns, each wrapper forwards the first hits of
 * its target buffer and of each decoy trial's buffer to the original context.
 */
using System.Linq;
using System.Threading;
using TopDown.Collections;

using System.Runtime.CompilerServices;
using System;
using System.Collections.Generic;

namespace TopDown.Search
{
    public class ExtraHitsBufferAlgorithm : WrappingSearchAlgorithm, ISearchAlgorithm
    {
        private int _maxNumberHits;
        private int _bufferHitCount;

        public ExtraHitsBufferAlgorithm(ISearchAlgorithm wrappedAlgorithm, int maxNumberHits, int bufferHitCount = 10) : base (wrappedAlgorithm)
        {
            _maxNumberHits = maxNumberHits;
            _bufferHitCount = bufferHitCount;
        }

        public void Run(ITargetSearchContextNew[] targetSearchContexts, bool runForward, int numDecoyTrials, ISearchRunnerParameters searchRunnerParameters, ICoreInformationProvider coreInformationProvider, CancellationToken cancellationToken, IProgress<double> progress)
        {
            // For example, a buffer count of 10, MaximumNumberOfHits 5 and _maxNumberHits 3 give
            // buffers of 10 hits each, while only 3 per collection are forwarded.
            var numberHits = Math.Max(Math.Max(_bufferHitCount, searchRunnerParameters.MaximumNumberOfHits), _maxNumberHits);
            var extraHitTargets = targetSearchContexts.Select(t => new TargetSearchContext(t, numberHits, _maxNumberHits, numDecoyTrials)).ToArray();
            WrappedAlgorithm.Run(extraHitTargets, runForward, numDecoyTrials, searchRunnerParameters, coreInformationProvider, cancellationToken, progress);

            foreach (var contexts in extraHitTargets)
            {
                // Forwarding happens only after the whole wrapped run, so the original context
                // sees none of the hits added during the search.
                contexts.AddAllHitsToWrapped();
            }
        }

        private class TargetSearchContext : ITargetSearchContextNew
        {
            private ITargetSearchContextNew _original;
            private int _numberHitsToReturn;

            private IBestNCollection<HitKey, IHit> _hits;
            private IBestNCollection<HitKey, IHit>[] _decoyHits;

            public TargetSearchContext(ITargetSearchContextNew original, int maxHitsPerTarget, int numberHitsToReturn, int numDecoyTrials)
            {
                _original = original;
                _numberHitsToReturn = numberHitsToReturn;

                // The buffers are capped at maxHitsPerTarget and keyed by HitKey.CreateFromHit.
                // The key, not the hit, decides which entries the collection keeps.
                _hits = new LowestNCollection<HitKey, IHit>(maxHitsPerTarget);

                // There is one buffer per decoy trial, so any decoyTrial passed in must lie in the
                // range 0 to numDecoyTrials - 1.
                _decoyHits = new IBestNCollection<HitKey, IHit>[numDecoyTrials];
                for (var i = 0; i < numDecoyTrials; i++)
                {
                    _decoyHits[i] = new LowestNCollection<HitKey, IHit>(maxHitsPerTarget);
                }
            }

            public ITarget Target => _original.Target;
            /// <summary>
            /// Hits and DecoyHits expose the buffers rather than the original's collections. The
            /// wrapped algorithm therefore sees only what the buffers currently hold.
            /// </summary>
            public IEnumerable<IHit> Hits => _hits;
            public IEnumerable<IHit>[] DecoyHits => _decoyHits;
            public ITargetMatchInfo TargetMatchInfo => _original.TargetMatchInfo;

            public void AddHit(IHit hit, bool isDecoy, int decoyTrial)
            {
                var hitCollection = GetHitCollection(isDecoy, decoyTrial);
                AddHit(hitCollection, hit);
            }

            private void AddHit(IBestNCollection<HitKey, IHit> collection, IHit hit)
            {
                collection.Add(GetKey(hit), hit);
            }

            /// <summary>
            /// Removal affects only the buffer; the original context has received nothing at this
            /// stage.
            /// </summary>
            public bool RemoveHit(IHit hit, bool isDecoy, int decoyTrial)
            {
                var hitCollection = GetHitCollection(isDecoy, decoyTrial);
                return hitCollection.Remove(hit);
            }

            private IBestNCollection<HitKey, IHit> GetHitCollection(bool isDecoy, int decoyTrial)
            {
                return isDecoy ? _decoyHits[decoyTrial] : _hits;
            }

            private HitKey GetKey(IHit hit)
            {
                return HitKey.CreateFromHit(hit);
            }

            public void AddAllHitsToWrapped()
            {
                // Target hits are forwarded with isDecoy false and trial 0, and each decoy buffer
                // is forwarded with its own trial index.
                ReturnLimitedHits(Hits, false, 0);

                for (var i = 0; i < DecoyHits.Length; i++)
                {
                    ReturnLimitedHits(DecoyHits[i], true, i);
                }
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private void ReturnLimitedHits(IEnumerable<IHit> hits, bool isDecoy, int decoyTrial)
            {
                var i = 0;

                foreach (var hit in hits)
                {
                    _original.AddHit(hit, isDecoy, decoyTrial);

                    if (++i >= _numberHitsToReturn)
                    {
                        return;
                    }
                }
            }
        }
    }
}
