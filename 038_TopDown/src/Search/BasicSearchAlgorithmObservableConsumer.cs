/*
 * Does the same work as the basic consumer, but the provider returns an IObservable of candidates
 * instead of a sequence, and each pushed candidate is scored through the base class's
 * ProcessProteoform. SearchStarting must run before Run, because the messenger it stores is passed
 * to the provider. Run first removes targets that have no fragments. For each candidate it records
 * the forward hits, if requested, and then one set of hits per decoy trial in that candidate's
 * target context.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using TopDown.Messaging;

namespace TopDown.Search;

public class BasicSearchAlgorithmObservableConsumer : BasicSearchAlgorithmBase, ISearchAlgorithm
{
    /// <summary>
    /// Constructor-only settings. The delta-m flag and the tolerance are passed to the base class
    /// when the algorithm is built and are not read again by this class.
    /// </summary>
    public class Parameters : ParametersBase
    {
        public const string DeltaMKey = "delta_m";
        public bool DeltaM
        {
            get { return GetParameter<bool>(DeltaMKey); }
            set { SetParameter(DeltaMKey, value); }
        }

        public const string IgnoreDeltaMToleranceMKey = "ignore_delta_m_tolerance";
        public TopDown.ITolerance IgnoreDeltaMTolerance
        {
            get { return GetTolerance(IgnoreDeltaMToleranceMKey); }
            set { SetParameter(IgnoreDeltaMToleranceMKey, value); }
        }

        public Parameters(bool deltaM = false, TopDown.ITolerance ignoreDeltaMTolerance = null) :
            base()
        {
            DeltaM = deltaM;
            // Null becomes a zero tolerance, so the key is always filled after construction.
            IgnoreDeltaMTolerance = ignoreDeltaMTolerance == null ? TopDown.Tolerance.Create(0) : ignoreDeltaMTolerance;
        }

        public override void EnsureDefaultValues()
        {
            SetParameter(DeltaMKey, false, false);
            // Default values: delta-m off, and a tolerance of zero written as the text "0Da".
            SetParameter(IgnoreDeltaMToleranceMKey, "0Da", false);
        }
    }

    private IObservableTargetSearchContextProvider _targetSearchContextProvider;
    private ParallelOptions _parallelOptions;
    private IMessenger _messenger;

    public BasicSearchAlgorithmObservableConsumer(IObservableTargetSearchContextProvider targetSearchContextProvider,
        ParallelOptions parallelOptions, Parameters parameters) :
        base(parameters.DeltaM, parameters.IgnoreDeltaMTolerance)
    {
        _targetSearchContextProvider = targetSearchContextProvider;
        _parallelOptions = parallelOptions;
    }

    public override void SearchStarting(IMessenger messenger)
    {
        base.SearchStarting(messenger);
        _messenger = messenger;
    }

    public void Run(ITargetSearchContextNew[] targetSearchContexts, bool runForward, int numDecoyTrials,
        ISearchRunnerParameters searchRunnerParameters, TopDown.ICoreInformationProvider coreInformationProvider,
        CancellationToken cancellationToken, IProgress<double> progress)
    {
        var proteoformMatcher = GetProteoformMatcher(coreInformationProvider);
        var fragmentTolerance = searchRunnerParameters.FragmentTolerance;

        // Only targets that have at least one fragment are offered to the provider.
        var targetSearchContextsArray = targetSearchContexts.Where(x => x.TargetMatchInfo.Fragments.Count > 0).ToArray();
        var candidateTargetSearchContexts = _targetSearchContextProvider.GetCandidateTargetSearchContextsObservable(
            targetSearchContextsArray, numDecoyTrials, _messenger, cancellationToken, progress);

        // SubscribeOn(Scheduler.Immediate) subscribes on the calling thread. Run returns as soon
        // as Subscribe returns, so all candidates have been processed by then only if the
        // observable emits synchronously. Rx delivers OnNext calls one at a time per subscription.
        // Because no onError handler is supplied, Rx's default handler rethrows any error
        // notification.
        candidateTargetSearchContexts.SubscribeOn(Scheduler.Immediate).Subscribe(candidateTargetSearchContext =>
        {
            if (candidateTargetSearchContext != null)
            {
                ProcessCandidateTargetSearchContext(candidateTargetSearchContext, proteoformMatcher, runForward,
                    numDecoyTrials, coreInformationProvider, fragmentTolerance);
            }
        });
    }

    private void ProcessCandidateTargetSearchContext(ICandidateTargetSearchContext candidateTargetSearchContext,
        ProteoformMatcher proteoformMatcher, bool runForward, int numDecoyTrials,
        TopDown.ICoreInformationProvider coreInformationProvider, TopDown.ITolerance fragmentTolerance)
    {
        // An empty or null sequence skips both forward and decoy scoring for this candidate.
        if (string.IsNullOrEmpty(candidateTargetSearchContext.CandidateProteoform.Proteoform.Sequence))
        {
            return;
        }

        var targetSearchContext = candidateTargetSearchContext.TargetSearchContext;
        if (runForward)
        {
            // Forward scoring records hits with decoy flag false and trial 0.
            ProcessProteoform(proteoformMatcher, targetSearchContext, candidateTargetSearchContext.CandidateProteoform,
                false, 0, 0, coreInformationProvider, fragmentTolerance);
        }

        var decoyCandidateProteoforms = candidateTargetSearchContext.DecoyCandidateProteoforms;
        if (decoyCandidateProteoforms != null)
        {
            // Indexes decoyCandidateProteoforms[i] for every trial below numDecoyTrials, so the
            // provider must supply that many decoys whenever the array is not null.
            for (var i = 0; i < numDecoyTrials; i++)
            {
                ProcessProteoform(proteoformMatcher, targetSearchContext, decoyCandidateProteoforms[i], true, i, 0,
                    coreInformationProvider, fragmentTolerance);
            }
        }
    }
}
