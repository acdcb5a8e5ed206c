using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TopDown.Messaging;
using TopDown.SpectralProcessing;
using TopDown.Tools;
using TopDownProteomics.Chemistry;
using Math = System.Math;

namespace TopDown.Search;

/// <summary>
/// Searches every candidate proteoform against all precursors of all targets at once, sliding each
/// candidate to precursors within the precursor tolerance and scoring forward and decoy matches in
/// parallel.
/// </summary>
public class LegacyBiomarkerSearchAlgorithm : BasicSearchAlgorithmBase, ISearchAlgorithm
{
    private readonly IDecoyCandidateProteoformFactory _decoyFactory;
    private readonly ParallelOptions _parallelOptions;

    private ICandidateProteoformProvider _candidateProteoformProvider;
    private ITolerance _precursorTolerance;
    private int _minimumMatchingFragments;
    private IMessenger _messenger;

    public LegacyBiomarkerSearchAlgorithm(
        ICandidateProteoformProvider candidateProteoformProvider,
        IDecoyCandidateProteoformFactory decoyFactory,
        ParallelOptions parallelOptions,
        Parameters parameters)
        :base(parameters.DeltaM, parameters.IgnoreDeltaMTolerance)
    {
        this._candidateProteoformProvider = candidateProteoformProvider;
        _decoyFactory = decoyFactory;
        _parallelOptions = parallelOptions;
        this._precursorTolerance = parameters.GetTolerance(Parameters.PrecursorWindowToleranceKey);
        this._minimumMatchingFragments = parameters.GetParameter<int>(Parameters.MinimumMatchingFragmentsKey);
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

        // Build a dictionary to go from precursor to target
        var precursorMap = new Dictionary<IInferredNeutralMass, ITargetSearchContextNew>();
        var precursorsList = new List<IInferredNeutralMass>();
        // Stays at double.MaxValue only when no precursors exist, but indexing the first precursor
        // below throws first in that case.
        var minimumPrecursorMass = double.MaxValue;
        for (var i = 0; i < targetSearchContexts.Length; i++)
        {
            var precursors = targetSearchContexts[i].TargetMatchInfo.Precursors;

            foreach (var precursor in precursors)
            {
                // A precursor shared by two targets makes Add throw, so each precursor object must
                // belong to exactly one target context.
                precursorMap.Add(precursor, targetSearchContexts[i]);
                precursorsList.Add(precursor);
                minimumPrecursorMass = Math.Min(minimumPrecursorMass, precursor.Mass);
            }
        }

        // Throws when there are no precursors at all, since the list is indexed before any check.
        var precursorMassType = precursorsList[0].MassType;

        // The slider compares every candidate at one mass type, so mixed precursor mass types are
        // rejected up front.
        if (precursorsList.Any(p => p.MassType != precursorMassType))
            throw new ArgumentException("Precursors do not all have the same mass type.", "precursors");

        var precursorsArray = precursorsList.ToArray();

        // One slider is shared by all parallel iterations of the loop below.
        var slider = new ProteoformSlider();

        _candidateProteoformProvider
            .GetCandidates(null, _messenger, cancellationToken, progress)
            .RunParallelOrSerialForEach(_parallelOptions,
                candidate =>
                {
                    // check the mass of this candidate proteoform to the lightest precursor to rule out proteoforms smaller than all of these precursors
                    if (_precursorTolerance.IsWithinTolerance(candidate.GetMass(MassType.Monoisotopic), minimumPrecursorMass) < 0)
                        return;

                    // With runForward false only decoys are scored, which lets a run produce decoy
                    // statistics alone.
                    if (runForward)
                    {
                        // Get each matching target-precursor pair
                        var candidateMatchingPrecursors = slider.Slide(candidate, precursorsArray, _precursorTolerance, precursorMassType, coreInformationProvider);

                        // For each target-precursor pair
                        foreach (var p in candidateMatchingPrecursors)
                        {
                            // Get the context
                            var context = precursorMap[p.Observation];

                            // Process forward
                            ProcessProteoform(proteoformMatcher, context, p.Theoretical, false, 0, _minimumMatchingFragments, coreInformationProvider, fragmentTolerance);
                        }
                    }

                    // Decoys come from every candidate that passed the mass check, whether or not
                    // it matched a precursor in the forward pass.
                    if (numDecoyTrials > 0)
                    {
                        // All decoys for this candidate are generated before any is slid, one per
                        // trial index.
                        var decoyProteoforms = new ICandidateProteoform[numDecoyTrials];

                        for (var i = 0; i < numDecoyTrials; i++)
                            decoyProteoforms[i] = _decoyFactory.GenerateDecoy(candidate, coreInformationProvider, null);

                        for (var j = 0; j < numDecoyTrials; j++)
                        {
                            // Get each matching target-precursor pair
                            var candidateMatchingDecoyPrecursors = slider.Slide(decoyProteoforms[j], precursorsArray, _precursorTolerance, precursorMassType, coreInformationProvider);

                            // For each target-precursor pair
                            foreach (var p in candidateMatchingDecoyPrecursors)
                            {
                                // Get the context
                                var context = precursorMap[p.Observation];

                                // The trial index j is passed so that each decoy trial keeps its
                                // hits separately in the context.
                                ProcessProteoform(proteoformMatcher, context, p.Theoretical, true, j, _minimumMatchingFragments, coreInformationProvider, fragmentTolerance);
                            }
                        }
                    }
                });
    }

    public class Parameters : ParametersBase
    {
        /// <summary>
        /// The key for the setting with the tolerance for the mass difference between the sliding reference and experimental precursors
        /// </summary>
        public const string PrecursorWindowToleranceKey = "precursor_window_tolerance";

        /// <summary>
        /// The key for the setting indicating whether to configure the graph based
        /// on deltaM instead of mass
        /// </summary>
        public const string DeltaMKey = "delta_m";

        /// <summary>
        /// The key for the setting indicating the minimum number of peaks from the observations that need to match the sliding reference 
        /// </summary>
        public const string MinimumMatchingFragmentsKey = "minimum_matching_fragments";

        /// <summary>
        /// Settings key for the tolerance used as the ignore-deltaM tolerance handed to the base
        /// class.
        /// </summary>
        public const string IgnoreDeltaMToleranceMKey = "ignore_delta_m_tolerance";

        /// <summary>
        /// Initializes a new instance of the <see cref="Parameters"/> class.
        /// </summary>
        public Parameters(bool deltaM = false)
        {
            DeltaM = deltaM;
        }

        /// <summary>
        /// Gets or sets the maximum difference between a precursor and a proposed sliding reference.
        /// </summary>
        public ITolerance PrecursorTolerance
        {
            get => GetTolerance(PrecursorWindowToleranceKey);
            set => SetParameter(PrecursorWindowToleranceKey, value);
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

        /// <summary>
        /// Gets or sets the tolerance handed to the base class as its ignore-deltaM tolerance.
        /// </summary>
        public ITolerance IgnoreDeltaMTolerance
        {
            get => GetTolerance(IgnoreDeltaMToleranceMKey);
            set => SetParameter(IgnoreDeltaMToleranceMKey, value);
        }

        /// <summary>
        /// Defaults are 10 ppm precursor window, mass-based graph, at least one matching fragment
        /// and a 0 Da ignore-deltaM tolerance; the false argument is passed to every call.
        /// </summary>
        public override void EnsureDefaultValues()
        {
            SetParameter(PrecursorWindowToleranceKey, Tolerance.Create(10, MassUnit.ppm), false);
            SetParameter(DeltaMKey, false, false);
            SetParameter(MinimumMatchingFragmentsKey, 1, false);
            SetParameter(IgnoreDeltaMToleranceMKey, "0Da", false);
        }
    }
}
