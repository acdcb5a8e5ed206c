/*
 * Matches candidate proteoforms against observed precursor masses and streams each match, with
 * freshly generated decoys, as a search context. The precursors of all target contexts are
 * flattened into an array and into a map back to their owning context. Each base candidate is then
 * slid over that array within the precursor tolerance, in parallel, and the enumerable form wraps
 * the observable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using TopDown.Messaging;
using TopDown.SpectralProcessing;

namespace TopDown.Search;

public class SlidingObservableCandidateProteoformProvider : IObservableTargetSearchContextProvider, ITargetSearchContextProvider
{
    public class Parameters : ParametersBase
    {
        public const string PrecursorWindowToleranceKey = "precursor_window_tolerance";

        public Parameters(ITolerance precursorTolerance)
        {
            PrecursorTolerance = precursorTolerance;
        }

        public ITolerance PrecursorTolerance
        {
            // The tolerance is kept in the parameter bag under PrecursorWindowToleranceKey rather
            // than in a field.
            get => GetTolerance(PrecursorWindowToleranceKey);
            set => SetParameter(PrecursorWindowToleranceKey, value, true);
        }

        public override void EnsureDefaultValues()
        {
            // The default precursor window is 1000 ppm.
            SetParameter(PrecursorWindowToleranceKey, Tolerance.Create(1000, MassUnit.ppm), false);
        }
    }

    private ICandidateProteoformProvider _baseProvider;
    private ITolerance _precursorTolerance;
    private IDecoyCandidateProteoformFactory _decoyCandidateProteoformFactory;
    private ICoreInformationProvider _coreInformationProvider;
    private ParallelOptions _parallelOptions;

    public SlidingObservableCandidateProteoformProvider(ICandidateProteoformProvider baseCandidateProteoformProvider,
        Parameters parameters, IDecoyCandidateProteoformFactory decoyCandidateProteoformFactory, ICoreInformationProvider coreInformationProvider, ParallelOptions parallelOptions)
    {
        _baseProvider = baseCandidateProteoformProvider;
        // The tolerance is read once here, so later changes to parameters do not reach this
        // provider.
        _precursorTolerance = parameters.GetTolerance(Parameters.PrecursorWindowToleranceKey);
        _decoyCandidateProteoformFactory = decoyCandidateProteoformFactory;
        _coreInformationProvider = coreInformationProvider;
        _parallelOptions = parallelOptions;
    }

    public IEnumerable<ICandidateTargetSearchContext> GetCandidateTargetSearchContexts(IEnumerable<ITargetSearchContextNew> contexts,
        int numDecoys, IMessenger? messenger = null, CancellationToken cancellationToken = default, IProgress<double>? progress = null)
    {
        // ToEnumerable subscribes when enumeration starts, and the observable runs the whole
        // search during subscription, so items come out only after it finishes.
        return
            GetCandidateTargetSearchContextsObservable(contexts, numDecoys, messenger, cancellationToken, progress)
                .ToEnumerable();
    }

    public IObservable<ICandidateTargetSearchContext> GetCandidateTargetSearchContextsObservable(
        IEnumerable<ITargetSearchContextNew> contexts, int numDecoys, IMessenger messenger = null,
        CancellationToken cancellationToken = default, IProgress<double> progress = null)
    {
        var slider = new ProteoformSlider();
        var precursorMap = new Dictionary<IInferredNeutralMass, ITargetSearchContextNew>();
        var precursors = new List<IInferredNeutralMass>();
        double minMass = double.MaxValue;
        foreach (var context in contexts)
        {
            var targetMatchInfo = (IMatcherTargetInfo)context.TargetMatchInfo;
            foreach (var precursor in targetMatchInfo.Precursors)
            {
                // Dictionary.Add throws if the same precursor appears twice, including across two
                // contexts, because each precursor must map to exactly one context.
                precursorMap.Add(precursor, context);
                precursors.Add(precursor);
                minMass = Math.Min(minMass, precursor.Mass);
            }
        }

        // Empty input throws here because there is no first precursor. All precursors must share
        // its mass type because the slider is given only one.
        TopDownProteomics.Chemistry.MassType precursorMassType = precursors[0].MassType;
        if (precursors.Any(p => p.MassType != precursorMassType))
        {
            throw new ArgumentException("Precursors do not all have the same mass type.", nameof(precursors));
        }

        var precursorsArray = precursors.ToArray();

        // The search runs synchronously inside subscribe, so each new subscription repeats it in
        // full.
        return Observable.Create<ICandidateTargetSearchContext>(obs =>
        {
            var gate = new object();
            // The cancellation token and progress go only to the base provider; _parallelOptions
            // carries its own settings for the loop.
            Parallel.ForEach(_baseProvider.GetCandidates(null, messenger, cancellationToken, progress), _parallelOptions, (candidate) =>
            {
                foreach (var slidingReferencePair in slider.Slide(candidate, precursorsArray,
                             _precursorTolerance, precursorMassType, _coreInformationProvider))
                {
                    var context = precursorMap[slidingReferencePair.Observation];
                    // Every match gets numDecoys new decoys built from its theoretical proteoform;
                    // a count of zero gives an empty array.
                    var decoys = new ICandidateProteoform[numDecoys];
                    for (int i = 0; i < numDecoys; i++)
                    {
                        decoys[i] = _decoyCandidateProteoformFactory.GenerateDecoy(slidingReferencePair.Theoretical,
                            _coreInformationProvider, null);
                    }

                    CandidateTargetSearchContext candidateTargetSearchContext =
                        new CandidateTargetSearchContext(slidingReferencePair.Theoretical,
                            decoys, context);

                    // Matches are produced on several threads, and the lock keeps OnNext calls
                    // from overlapping, as observers expect.
                    lock (gate)
                    {
                        obs.OnNext(candidateTargetSearchContext);
                    }
                }
            });

            // Completion follows the end of the parallel loop, so subscribers see it only after
            // every candidate has been processed.
            obs.OnCompleted();

            // Nothing needs disposing because all work is finished by the time subscribe returns.
            return Disposable.Empty;
        });
    }
}
