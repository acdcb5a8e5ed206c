/*
 * Turns candidate proteoforms into search contexts by sliding each candidate over the precursors
 * of the target contexts and attaching decoys to each matching window. A background task fills a
 * BlockingCollection while the returned iterator drains it, so results stream out as they are
 * found; the bag behind the collection keeps no order. The task starts as soon as
 * GetCandidateTargetSearchContexts is called, whether or not the result is ever enumerated.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TopDown.SpectralProcessing;
using TopDown.Tools;
using TopDown.Messaging;

namespace TopDown.Search
{
    public class SlidingCandidateProteoformProducer : ITargetSearchContextProvider
    {
        /// <summary>
        /// Holds the precursor window tolerance under a string key; EnsureDefaultValues supplies
        /// 1000 Da.
        /// </summary>
        public class Parameters : ParametersBase
        {
            public const string PrecursorWindowToleranceKey = "precursor_window_tolerance";
            public Parameters(ITolerance precursorTolerance)
            {
                this.PrecursorTolerance = precursorTolerance;
            }

            public ITolerance PrecursorTolerance
            {
                get => GetTolerance(PrecursorWindowToleranceKey);
                set
                {
                    SetParameter(PrecursorWindowToleranceKey, value, true);
                }
            }
            public override void EnsureDefaultValues()
            {
                SetParameter(PrecursorWindowToleranceKey, Tolerance.Create(1000, MassUnit.Da), false);
            }
        }

        private ICandidateProteoformProvider _baseProvider;
        private ITolerance _precursorTolerance;
        private IDecoyCandidateProteoformFactory _decoyCandidateProteoformFactory;
        private ICoreInformationProvider _coreInformationProvider;
        private ParallelOptions _parallelOptions;

        public SlidingCandidateProteoformProducer(ICandidateProteoformProvider baseCandidateProteoformProvider,
                                                    Parameters parameters,
                                                    IDecoyCandidateProteoformFactory decoyCandidateProteoformFactory,
                                                    ICoreInformationProvider coreInformationProvider,
                                                    ParallelOptions parallelOptions)
        {
            _baseProvider = baseCandidateProteoformProvider;
            // The tolerance is read once here; the Parameters object itself is not kept.
            _precursorTolerance = parameters.GetTolerance(Parameters.PrecursorWindowToleranceKey);
            _decoyCandidateProteoformFactory = decoyCandidateProteoformFactory;
            _coreInformationProvider = coreInformationProvider;
            _parallelOptions = parallelOptions;
        }

        public IEnumerable<ICandidateTargetSearchContext> GetCandidateTargetSearchContexts(IEnumerable<ITargetSearchContextNew> contexts, int numDecoys, IMessenger messenger = null,
                                                                                        CancellationToken cancellationToken = default,
                                                                                        IProgress<double> progress = null)
        {
            ProteoformSlider slider = new ProteoformSlider();
            BlockingCollection<ICandidateTargetSearchContext> candidateTargetSearchContexts = new BlockingCollection<ICandidateTargetSearchContext>(new ConcurrentBag<ICandidateTargetSearchContext>());

            var producer = Task.Run(() =>
            {
                try
                {
                // The base provider receives null in place of targets; matching to targets happens
                // below through the slider.
                var candidates = _baseProvider.GetCandidates(null, messenger, cancellationToken, progress);

                TaskUtility.RunParallelOrSerialForEach(candidates, _parallelOptions, candidate =>
                {
                    // contexts is enumerated again for every candidate, and from several threads
                    // at once if the loop runs in parallel.
                    foreach (var context in contexts)
                    {
                        var targetPrecursorArray = context.Target.Precursors.ToArray();
                        if (targetPrecursorArray.IsNotNullAndAny())
                        {
                            // The first precursor's mass type is used for all precursors of this
                            // context.
                            var massType = targetPrecursorArray.First().MassType;
                            // If the candidate is lighter than the smallest precursor beyond
                            // tolerance, only this context is skipped.
                            if (_precursorTolerance.IsWithinTolerance(candidate.GetMass(massType), targetPrecursorArray.Min(p => p.Mass)) < 0)
                                continue;

                            // Each window matching any precursor becomes its own search context,
                            // so one window matching two precursors yields two contexts for the
                            // same target.
                            foreach (var match in slider.Slide(candidate, targetPrecursorArray, _precursorTolerance, massType, _coreInformationProvider))
                            {
                                // Decoys are built from the sub-candidate window, not the full
                                // candidate; numDecoys of 0 gives an empty array.
                                var decoyCandidates = new ICandidateProteoform[numDecoys];
                                for (int i = 0; i < numDecoys; i++)
                                    decoyCandidates[i] = _decoyCandidateProteoformFactory.GenerateDecoy(match.Theoretical, _coreInformationProvider, null);
                                var candidateTargetSearchContext = new CandidateTargetSearchContext(match.Theoretical, decoyCandidates, context);
                                candidateTargetSearchContexts.Add(candidateTargetSearchContext);
                            }
                        }
                    }
                });

                }
                finally
                {
                // Without this, consumers of the enumerable would block forever; it runs even
                // when an exception is thrown above.
                candidateTargetSearchContexts.CompleteAdding();
                }
            });
            // Consume is a local iterator, so nothing is read until the caller enumerates; the
            // producer task is already running by then.
            return Consume();

            // An exception of the producer is thrown to the consumer once the added contexts are read.
            IEnumerable<ICandidateTargetSearchContext> Consume()
            {
                // The loop ends once CompleteAdding has run and the collection is empty;
                // cancelling the token stops it with OperationCanceledException.
                foreach (var item in candidateTargetSearchContexts.GetConsumingEnumerable(cancellationToken))
                    yield return item;
                // GetResult rethrows the original exception rather than an AggregateException.
                producer.GetAwaiter().GetResult();
            }
        }
    }
}
