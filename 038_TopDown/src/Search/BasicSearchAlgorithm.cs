/*
 * Searches candidate proteoforms against spectrum targets. Run keeps only targets with fragments
 * and streams candidates from the provider through TaskUtility.RunParallelOrSerialForEach into
 * ProcessCandidateProteoform. Each candidate is checked against every kept target it is valid for,
 * once as a forward match and once per decoy; the decoys are built once per candidate. Matching
 * and hit storage are done by the base class, and Parameters carries the delta-m switch and its
 * ignore tolerance into the base constructor.
 */
using System.Threading;
using TopDown.MassSpectrometry;
using TopDown.Messaging;
using TopDown.SpectralProcessing;
using TopDown.Tools;
using TopDownProteomics;
using TopDownProteomics.Chemistry;

namespace TopDown.Search
{
    public class BasicSearchAlgorithm : BasicSearchAlgorithmBase, ISearchAlgorithm
    {
        /// <summary>
        /// Values live in the base parameter store under the key constants, so the properties read
        /// and write that store; a null ignore tolerance becomes 0 Da.
        /// </summary>
        public class Parameters:ParametersBase
        {
            public const string DeltaMKey = "delta_m";
            public const string IgnoreDeltaMToleranceMKey = "ignore_delta_m_tolerance";
            

            public Parameters(bool deltaM = false, ITolerance ignoreDeltaMTolerance = null)
            {
                DeltaM = deltaM;
                IgnoreDeltaMTolerance = ignoreDeltaMTolerance ?? Tolerance.Create(0,MassUnit.Da);
            }


            public bool DeltaM
            {
                get => GetParameter<bool>(DeltaMKey);
                set => SetParameter(DeltaMKey, value);
            }
            public ITolerance IgnoreDeltaMTolerance
            {
                get => GetTolerance(IgnoreDeltaMToleranceMKey);
                set => SetParameter(IgnoreDeltaMToleranceMKey, value);
            }


            /// <summary>
            /// Registers the same defaults the constructor uses: delta-m off and a 0 Da ignore
            /// tolerance.
            /// </summary>
            public override void EnsureDefaultValues()
            {
                SetParameter(DeltaMKey, false, false);
                SetParameter(IgnoreDeltaMToleranceMKey, "0Da", false);
            }
        }

        private ICandidateProteoformProvider _candidateProteoformProvider;
        private IDecoyCandidateProteoformFactory _decoyFactory;
        private ParallelOptions _parallelOptions;
        private IMessenger _messenger;
        public BasicSearchAlgorithm(ICandidateProteoformProvider candidateProteoformProvider, IDecoyCandidateProteoformFactory decoyFactory, ParallelOptions parallelOptions, Parameters parameters) : base(parameters.DeltaM,parameters.IgnoreDeltaMTolerance)
        {
            _candidateProteoformProvider = candidateProteoformProvider;
            _decoyFactory = decoyFactory;
            _parallelOptions = parallelOptions;
        }

        /// <summary>
        /// Keeps the messenger for Run, which passes it to the candidate provider; if Run is called
        /// first, null is passed.
        /// </summary>
        public override void SearchStarting(IMessenger messenger)
        {
            base.SearchStarting(messenger);
            _messenger = messenger;
        }

        public void Run(ITargetSearchContextNew[] targetSearchContexts, bool runForward, int numDecoyTrials, ISearchRunnerParameters searchRunnerParameters, ICoreInformationProvider coreInformationProvider, CancellationToken cancellationToken, IProgress<double> progress)
        {
            // One matcher is made per run and shared by every candidate callback.
            var proteoformMatcher = GetProteoformMatcher(coreInformationProvider);
            var fragmentTolerance = searchRunnerParameters.FragmentTolerance;
            // targets is built from the same filtered array, so targets[i] belongs to
            // contextsToSearch[i]; ProcessCandidateProteoform relies on that pairing when it
            // checks validity.
            var contextsToSearch = targetSearchContexts.Where(x => x.TargetMatchInfo.Fragments.Count > 0).ToArray();
            var targets = contextsToSearch.Select(t => t.Target).ToArray();

            TaskUtility.RunParallelOrSerialForEach(_candidateProteoformProvider.GetCandidates(targets, _messenger, cancellationToken, progress), _parallelOptions, (candidateProteoform, loopState) =>
            {
                // Null candidates are skipped, and after cancellation each remaining callback
                // returns at once.
                if (candidateProteoform == null || cancellationToken.IsCancellationRequested)
                    return;

                ProcessCandidateProteoform(contextsToSearch, targets, proteoformMatcher, candidateProteoform, runForward, _candidateProteoformProvider, _decoyFactory, coreInformationProvider, fragmentTolerance, numDecoyTrials, searchRunnerParameters.RandomSeed);
            }, cancellationToken:cancellationToken);
        }

        private void ProcessCandidateProteoform(ITargetSearchContextNew[] targetInfos, ITarget[] targets, ProteoformMatcher proteoformMatcher, ICandidateProteoform candidateProteoform, bool runForward, ICandidateProteoformProvider candidateProteoformProvider, IDecoyCandidateProteoformFactory decoyFactory, ICoreInformationProvider coreInformationProvider, ITolerance fragmentTolerance, int numDecoyTrials, int randomSeed)
        {

            // A candidate with no sequence gives no hits and no decoys.
            if (string.IsNullOrEmpty(candidateProteoform.Proteoform.Sequence))
                return;

            ICandidateProteoform[]? decoys = null;
            if (numDecoyTrials > 0)
            {
                Random decoyRandomNumberGenerator;
                // With a nonzero seed and a known isoform, each candidate gets its own generator
                // made from accession, sequence and seed, so its decoys do not depend on the order
                // of parallel callbacks.
                if (randomSeed == 0 || candidateProteoform.Proteoform.BiologicalProteoform.Isoform == null)
                    decoyRandomNumberGenerator = new Random();
                else
                    decoyRandomNumberGenerator = RandomUtility.GenerateRandom(
                        candidateProteoform.Proteoform.BiologicalProteoform.Isoform!.ProteinEntry.AccessionNumber,
                        candidateProteoform.Proteoform.Sequence, randomSeed);

                // Decoys are made once here and reused for every target, so all targets see the
                // same decoys for this candidate; trial j is passed with each decoy's hits.
                decoys = new ICandidateProteoform[numDecoyTrials];
                for (int i = 0; i < numDecoyTrials; i++)
                    decoys[i] = decoyFactory.GenerateDecoy(candidateProteoform, coreInformationProvider, decoyRandomNumberGenerator);
            }

            for (int i = 0; i < targetInfos.Length; i++)
            {
                var targetInfo = targetInfos[i];

                if (candidateProteoformProvider.IsCandidateValidForTarget(candidateProteoform, targets[i]))
                {
                    // Both forward and decoy matches pass 0 as the minimum fragment count, so
                    // ProcessProteoform's filter lets any nonnegative count through.
                    if (runForward)
                        ProcessProteoform(proteoformMatcher, targetInfo, candidateProteoform, false, 0, 0, coreInformationProvider, fragmentTolerance);
                    if (decoys != null)
                    {
                        for (int j = 0; j < numDecoyTrials; j++)
                        
                            ProcessProteoform(proteoformMatcher, targetInfo, decoys[j], true, j, 0, coreInformationProvider, fragmentTolerance);                        
                    }
                }
            }
        }
    }
}
