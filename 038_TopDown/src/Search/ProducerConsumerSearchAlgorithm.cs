/*
 * Searches target contexts through a producer and consumers linked by a bounded BlockingCollection
 * of batches. Run starts ProduceCandidatePrecursorPairs on a background task. That task pulls
 * candidate/context pairs from the provider, packs them into arrays of up to _batchSize, adds each
 * array to _collection and calls CompleteAdding when the provider is exhausted. Meanwhile, Run's
 * calling thread consumes batches in parallel, scoring each pair's target candidate and its decoys
 * against the pair's context through ProcessProteoform. The consuming loop can end only after
 * CompleteAdding has been called and the queued batches are drained, or when it is cancelled.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TopDown.Messaging;
using TopDown.SpectralProcessing;
using TopDown.Tools;
using TopDownProteomics.Chemistry;

namespace TopDown.Search;

public class ProducerConsumerSearchAlgorithm : BasicSearchAlgorithmBase, ISearchAlgorithm
{
    private static readonly int _batchSize = 10;

    private ITargetSearchContextProvider _candidateProteoformProvider;
    private ParallelOptions _parallelOptions;
    private int _minimumMatchingFragments;
    private IMessenger _messenger;
    /// <summary>
    /// The bound of 100 set in the constructor makes Add block when consumers fall behind, so at
    /// most 100 batches (1,000 pairs) wait in memory.
    /// </summary>
    private readonly BlockingCollection<ICandidateTargetSearchContext[]> _collection;

    public ProducerConsumerSearchAlgorithm(
        ITargetSearchContextProvider candidateProteoformProvider,
        ParallelOptions parallelOptions,
        Parameters parameters)
        : base(parameters.DeltaM, parameters.IgnoreDeltaMTolerance)
    {
        _collection = new BlockingCollection<ICandidateTargetSearchContext[]>(100);
        _candidateProteoformProvider = candidateProteoformProvider;
        _parallelOptions = parallelOptions;
        _minimumMatchingFragments = parameters.GetParameter<int>(Parameters.MinimumMatchingFragmentsKey);
    }

    public override void SearchStarting(IMessenger messenger)
    {
        base.SearchStarting(messenger);
        this._messenger = messenger;
    }

    public void Run(ITargetSearchContextNew[] targetSearchContexts, bool runForward, int numDecoyTrials, ISearchRunnerParameters searchRunnerParameters, ICoreInformationProvider coreInformationProvider, CancellationToken cancellationToken, IProgress<double> progress)
    {
        var proteoformMatcher = GetProteoformMatcher(coreInformationProvider);
        var fragmentTolerance = searchRunnerParameters.FragmentTolerance;

        // Contexts with no fragments are never passed to the provider, so they get no hits.
        var contextsToSearch = targetSearchContexts.Where(x => x.TargetMatchInfo.Fragments.Count > 0).ToArray();

        Task.Run(() => ProduceCandidatePrecursorPairs(contextsToSearch, numDecoyTrials, cancellationToken, progress));

        _collection
            .GetConsumingPartitioner(cancellationToken)
            .RunParallelOrSerialForEach(_parallelOptions, batch =>
            {
                for (var i = 0; i < batch.Length; i++)
                {
                    // A pair can have a null target candidate and carry only decoys; in that case
                    // only the decoy scoring below runs.
                    if (batch[i].CandidateProteoform != null)
                        ProcessProteoform(proteoformMatcher, batch[i].TargetSearchContext, batch[i].CandidateProteoform!, false, 0, _minimumMatchingFragments, coreInformationProvider, fragmentTolerance);

                    var decoys = batch[i].DecoyCandidateProteoforms;

                    if (decoys != null)
                    {
                        // This loops over numDecoyTrials rather than decoys.Length, so the
                        // provider must supply at least that many decoys per pair. Passing j as
                        // the trial index sends each hit to its own decoy list.
                        for (var j = 0; j < numDecoyTrials; j++)
                        {
                            ProcessProteoform(proteoformMatcher, batch[i].TargetSearchContext, decoys[j], true, j, _minimumMatchingFragments, coreInformationProvider, fragmentTolerance);
                        }
                    }
                }
            });
    }

    private void ProduceCandidatePrecursorPairs(ITargetSearchContextNew[] contexts, int numDecoyTrials, CancellationToken cancellationToken, IProgress<double> progress)
    {
        var pairs = _candidateProteoformProvider.GetCandidateTargetSearchContexts(contexts, numDecoyTrials, _messenger, cancellationToken, progress);

        var pairBatch = new ICandidateTargetSearchContext[_batchSize];
        var progressValue = 0;

        foreach (var pair in pairs)
        {
            // A full batch is flushed only when the next pair arrives. With 25 pairs, pairs 11 and
            // 21 each flush a full batch of 10, and the last 5 are sent by the block after the
            // loop.
            if (progressValue == pairBatch.Length)
            {
                _collection.Add(pairBatch);
                // A fresh array is needed because the array just added now belongs to the
                // consumers, and refilling it would overwrite pairs they may still be reading.
                pairBatch = new ICandidateTargetSearchContext[_batchSize];
                progressValue = 0;
            }

            // progressValue is the count of slots filled in the current batch, not a progress
            // figure.
            pairBatch[progressValue++] = pair;
        }

        // With 20 pairs the loop ends with a full batch of 10 still unsent; Resize leaves it at 10
        // and it is added here. With no pairs at all, nothing is added.
        if (progressValue > 0)
        {
            Array.Resize(ref pairBatch, progressValue);
            _collection.Add(pairBatch);
        }

        // Without this call the consuming loop in Run would wait forever for more batches.
        _collection.CompleteAdding();
    }

    public class Parameters : ParametersBase
    {
        /// <summary>
        /// The key for the setting indicating whether to configure the graph based
        /// on deltaM instead of mass
        /// </summary>
        public const string DeltaMKey = "delta_m";

        /// <summary>
        /// The key for the setting indicating the minimum number of peaks from the observations that need to match the sliding reference 
        /// </summary>
        public const string MinimumMatchingFragmentsKey = "minimum_matching_fragments";

        public const string IgnoreDeltaMToleranceMKey = "ignore_delta_m_tolerance";

        /// <summary>
        /// A null ignoreDeltaMTolerance is replaced by a zero-dalton tolerance, which matches the
        /// "0Da" default set in EnsureDefaultValues.
        /// </summary>
        public Parameters(bool deltaM = false, int minimumMatchingFragments = 1, ITolerance ignoreDeltaMTolerance = null)
        {
            DeltaM = deltaM;
            MinimumMatchingFragments = minimumMatchingFragments;
            IgnoreDeltaMTolerance = ignoreDeltaMTolerance ?? Tolerance.Create(0, MassUnit.Da);
        }

        /// <summary>
        /// Gets or sets a value indicating whether to configure the graph based
        /// on deltaM instead of mass
        /// </summary>
        public bool DeltaM
        {
            get => GetParameter<bool>(DeltaMKey);
            set => SetParameter(DeltaMKey, value);
        }

        /// <summary>
        /// Gets or sets the minimum number of peaks from the observations that need to match the sliding reference
        /// </summary>
        public int MinimumMatchingFragments
        {
            get => GetParameter<int>(MinimumMatchingFragmentsKey);
            set => SetParameter(MinimumMatchingFragmentsKey, value);
        }

        public ITolerance IgnoreDeltaMTolerance
        {
            get => GetTolerance(IgnoreDeltaMToleranceMKey);
            set => SetParameter(IgnoreDeltaMToleranceMKey, value);
        }

        public override void EnsureDefaultValues()
        {
            SetParameter(DeltaMKey, false, false);
            SetParameter(MinimumMatchingFragmentsKey, 1, false);
            SetParameter(IgnoreDeltaMToleranceMKey, "0Da", false);
        }
    }
}
