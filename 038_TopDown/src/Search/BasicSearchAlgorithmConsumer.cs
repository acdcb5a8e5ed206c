/*
 * Runs the basic search by asking a provider for candidate pairings of a target and a proteoform
 * and scoring each one through the base class's ProcessProteoform. SearchStarting must be called
 * before Run, because Run passes the messenger captured there to the provider; without that call
 * the provider gets null. Run drops targets that have no observed fragments. Each remaining
 * candidate is scored once as forward (when runForward is set) and once per decoy trial, and its
 * hits go to that candidate's target search context.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TopDown.Messaging;

namespace TopDown.Search;

public class BasicSearchAlgorithmConsumer : BasicSearchAlgorithmBase, ISearchAlgorithm
{
    /// <summary>
    /// Settings read only by the constructor below. The delta-m flag and the ignore tolerance are
    /// handed to the base class once, so changing them after construction has no effect on this
    /// instance.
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
            // A null tolerance becomes a zero tolerance, so after this constructor the key always
            // holds a value.
            IgnoreDeltaMTolerance = ignoreDeltaMTolerance == null ? TopDown.Tolerance.Create(0) : ignoreDeltaMTolerance;
        }

        public override void EnsureDefaultValues()
        {
            SetParameter(DeltaMKey, false, false);
            // Defaults are delta-m off and a zero tolerance, given here as the text "0Da" rather
            // than as a tolerance object.
            SetParameter(IgnoreDeltaMToleranceMKey, "0Da", false);
        }
    }

    private ITargetSearchContextProvider _targetSearchContextProvider;
    private ParallelOptions _parallelOptions;
    private IMessenger _messenger;

    public BasicSearchAlgorithmConsumer(ITargetSearchContextProvider targetSearchContextProvider,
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
        // The matcher and fragment tolerance are fetched once per Run and shared by every
        // candidate processed below.
        var proteoformMatcher = GetProteoformMatcher(coreInformationProvider);
        var fragmentTolerance = searchRunnerParameters.FragmentTolerance;

        // Targets with an empty fragment list never reach the provider, so they end with no hits
        // from this search.
        var targetSearchContextsArray = targetSearchContexts.Where(x => x.TargetMatchInfo.Fragments.Count > 0).ToArray();
        var candidateTargetSearchContexts = _targetSearchContextProvider.GetCandidateTargetSearchContexts(
            targetSearchContextsArray, numDecoyTrials, _messenger, cancellationToken, progress);
        // The utility decides from _parallelOptions whether candidates run in parallel or one by
        // one; null items from the provider are skipped.
        Tools.TaskUtility.RunParallelOrSerialForEach(candidateTargetSearchContexts, _parallelOptions,
            (candidateTargetSearchContext, loopState) =>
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
        // A candidate with a null or empty sequence produces neither forward nor decoy hits.
        if (string.IsNullOrEmpty(candidateTargetSearchContext.CandidateProteoform.Proteoform.Sequence))
        {
            return;
        }

        var targetSearchContext = candidateTargetSearchContext.TargetSearchContext;
        if (runForward)
        {
            // Forward hits are recorded with the decoy flag false and trial 0.
            ProcessProteoform(proteoformMatcher, targetSearchContext, candidateTargetSearchContext.CandidateProteoform,
                false, 0, 0, coreInformationProvider, fragmentTolerance);
        }

        var decoyCandidateProteoforms = candidateTargetSearchContext.DecoyCandidateProteoforms;
        if (decoyCandidateProteoforms != null)
        {
            // Trial i uses decoyCandidateProteoforms[i], so the array needs at least
            // numDecoyTrials entries. With numDecoyTrials 2, decoys 0 and 1 are both scored
            // against the same target context.
            for (var i = 0; i < numDecoyTrials; i++)
            {
                ProcessProteoform(proteoformMatcher, targetSearchContext, decoyCandidateProteoforms[i], true, i, 0,
                    coreInformationProvider, fragmentTolerance);
            }
        }
    }
}
