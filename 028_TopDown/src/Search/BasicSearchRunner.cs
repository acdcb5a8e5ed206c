/*
 * Searches observed targets against a stream of candidate proteoforms, each paired with a decoy.
 * RunSearch and RunSearchOnPrecursor build TargetInfo objects, then RunSearchAux passes every
 * candidate pair through ProcessCandidateProteoform, either in a loop or with Parallel.ForEach. In
 * the parallel case the target infos, the matcher and the slider are shared across threads.
 * Depending on the parameters, each proteoform is scored by absolute-mass matching, biomarker
 * sliding, or both, and hits that pass CheckFilter accumulate on the TargetInfo. Only after all
 * candidates are done does FinalProcessing score the hits; GetTargetHitsPair then packages each
 * target with its decoy aggregates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TopDown.Database;
using TopDown.InstrumentData;
using TopDown.Interfaces;
using TopDown.Proteomics;
using TopDown.Scoring.Lambda;
using TopDown.Results;
using TopDown.Tools;

namespace TopDown.Search
{
    public class BasicSearchRunner : SearchRunnerBase, ISearchRunner
    {
        private readonly ICandidateProteoformProvider _candidateProteoformProvider;
        private readonly LambdaModel _lambdaModel;
        private readonly bool _combineAmbiguousHits;
        private readonly SearchParameters _searchParameters;
        private readonly ParallelOptions _parallelOptions;
        /// <summary>
        /// A value of 0 means no count was supplied, so GetTotalProteoformsInDatabase falls back to
        /// asking the provider.
        /// </summary>
        private readonly int _numberOfProteoformsInDatabase;
        private readonly Tolerance _precursorTolerance;

        public BasicSearchRunner(SearchParameters searchParameters, ICoreInformationProvider coreInformationProvider, ICandidateProteoformProvider absoluteMassCandidateProteoformProvider, LambdaModel lambdaModel, ParallelOptions parallelOptions = null, int totalProteoformsInDatabase = 0, int caching = 0)
            : base(searchParameters, coreInformationProvider)
        {
            _candidateProteoformProvider = absoluteMassCandidateProteoformProvider;
            _lambdaModel = lambdaModel;
            _searchParameters = searchParameters;
            _parallelOptions = parallelOptions;
            // caching (the size of a candidate cache the nodes may ask for) is not used: this runner keeps no cache.
            _numberOfProteoformsInDatabase = totalProteoformsInDatabase;
            // The precursor tolerance is only stored for absolute-mass searches; other uses read it
            // from the parameters.
            if (_searchParameters.AbsoluteMass)
            {
                _precursorTolerance = _searchParameters.PrecursorWindowTolerance;
            }
        }

        /// <summary>
        /// The search itself runs eagerly when this is called. Only the conversion of each finished
        /// TargetInfo into a pair is deferred until the result is enumerated.
        /// </summary>
        public IEnumerable<TargetFragmentCoveragesPair> RunSearch(IEnumerable<Target> targets)
        {
            return RunSearchAux(targets, _candidateProteoformProvider, _parallelOptions).Select(GetTargetHitsPair);
        }

        public TargetFragmentCoveragesPair RunSearchOnPrecursor(Target target,
            INeutralMassSummary precursor)
        {
            TargetInfo targetInfo = CreateTargetInfo(target, InformationProvider, GetTotalProteoformsInDatabase());
            // Replaces the target's own precursors with the single given one, so only that mass is
            // tried. Single() holds because one TargetInfo goes in and RunSearchAux returns the
            // same array.
            targetInfo.Precursors = new INeutralMassSummary[] { precursor };
            targetInfo = RunSearchAux(new TargetInfo[] { targetInfo }, _candidateProteoformProvider, _parallelOptions).Single();
            return GetTargetHitsPair(targetInfo);
        }

        public FragmentCoverage RunSingleCandidate(Target target, ChemicalProteoform proteoform)
        {
            ICandidateProteoform candidate = CandidateProteoform.CreateWithoutBiologicalInfo(proteoform, InformationProvider);
            return RunSingleCandidate(target, candidate);
        }

        public FragmentCoverage RunSingleCandidate(Target target, ICandidateProteoform candidate)
        {
            // The database size argument is 1 because only this one candidate is scored. No decoy
            // is run and FinalProcessing is skipped, so the returned coverage carries only matcher
            // scores.
            TargetInfo targetInfo = CreateTargetInfo(target, InformationProvider, 1);
            IList<FragmentCoverage> hit = ProcessProteoformAbsoluteMass(GetProteoformMatcher(), targetInfo, candidate);

            // The result is null when no coverage passed. Otherwise the coverage with the smallest
            // best-hit probability score is chosen: minimum scores of 1e-5 and 1e-8 pick the
            // second.
            return hit?.OrderBy(x => x.Hits.Min(h => h.ProbabilityScore)).FirstOrDefault();
        }

        private IList<TargetInfo> RunSearchAux(IEnumerable<Target> targets, ICandidateProteoformProvider candidateProteoformProvider, ParallelOptions parallelOptions)
        {
            // Computed once here so that every target gets the same total without querying the
            // provider per target.
            int totalCandidates = GetTotalProteoformsInDatabase();//caching this
            var targetInfos = targets.Select(t => CreateTargetInfo(t, InformationProvider, totalCandidates)).ToArray();
            return RunSearchAux(targetInfos, candidateProteoformProvider, parallelOptions);
        }

        private IList<TargetInfo> RunSearchAux(TargetInfo[] targetInfos, ICandidateProteoformProvider candidateProteoformProvider, ParallelOptions parallelOptions)
        {
            // Stays 0 when nobody listens, which skips the count query; UpdateProgress then
            // receives 0 as the total.
            int totalProteoforms = 0;
            if (IsSomeoneListeningToProgress())
            {
                totalProteoforms = candidateProteoformProvider.GetProteoformsSearchedCount();
            }

            // A single matcher and a single slider serve every candidate and target, across
            // threads in the parallel branch.
            var proteoformMatcher = GetProteoformMatcher();
            var proteoformSlider = new ProteoformSlider();
            
            if (parallelOptions == null)
            {
                int numberOfCandidateProteoformsProcessed = 0;
                foreach (var candidateProteoform in candidateProteoformProvider.GetCandidateProteoforms(InformationProvider))
                {
                    ProcessCandidateProteoform(targetInfos, proteoformMatcher, proteoformSlider, candidateProteoform);
                    numberOfCandidateProteoformsProcessed++;
                    // Progress is reported every 100 candidates. For 250 candidates, reports go
                    // out at 100 and 200, and the last 50 produce no report.
                    if (numberOfCandidateProteoformsProcessed % 100 == 0)
                    {
                        UpdateProgress(numberOfCandidateProteoformsProcessed, totalProteoforms);
                    }
                }
            }
            else
            {
                int numberOfCandidateProteoformsProcessed = 0;
                Parallel.ForEach(candidateProteoformProvider.GetCandidateProteoforms(InformationProvider), parallelOptions, candidateProteoform =>
                {
                    ProcessCandidateProteoform(targetInfos, proteoformMatcher, proteoformSlider, candidateProteoform);
                    // Interlocked keeps the shared count exact when several threads finish a
                    // candidate at once.
                    Interlocked.Increment(ref numberOfCandidateProteoformsProcessed);
                    if (numberOfCandidateProteoformsProcessed % 100 == 0)
                    {
                        UpdateProgress(numberOfCandidateProteoformsProcessed, totalProteoforms);
                    }
                });
            }

            // Runs only once all candidates are done, because deduplication, E-values and
            // parsimony need each target's complete hit set.
            FinalProcessing(targetInfos);

            return targetInfos;
        }
        
        private void ProcessCandidateProteoform(IList<TargetInfo> targetInfos, ProteoformMatcher proteoformMatcher, ProteoformSlider proteoformSlider, ICandidateProteoformForwardDecoyPair candidateProteoform)
        {
            var runDecoySearch = SearchParameters.RunDecoySearch;
            // A candidate with an empty forward sequence is dropped for every target, decoy
            // included, and is not counted in any PScore total.
            if (string.IsNullOrEmpty(candidateProteoform.Forward.Proteoform.Sequence))
            {
                return;
            }

            for (int ibs = 0; ibs < targetInfos.Count; ibs++)
            {
                TargetInfo targetInfo = targetInfos[ibs];
                // A target with no fragments cannot match, so it neither counts the candidate nor
                // receives hits.
                if (targetInfo.SortedFragments.Count == 0)
                {
                    continue;
                }
                // Counted once per forward/decoy pair, before either side is scored, so the total
                // reflects candidates tried rather than hits found.
                targetInfo.MatcherTargetInfo.PScore.IncrementTotalCandidates();

                // Forward
                ProcessProteoform(proteoformMatcher, proteoformSlider, targetInfo, candidateProteoform.Forward, false);

                // Decoy
                if (runDecoySearch)
                {
                    ProcessProteoform(proteoformMatcher, proteoformSlider, targetInfo, candidateProteoform.Decoy, true);
                }
            }
        }

        /// <summary>
        /// When both AbsoluteMass and Biomarker are set, both branches run for the same candidate
        /// and each adds its own hits with the same decoy flag.
        /// </summary>
        private void ProcessProteoform(ProteoformMatcher proteoformMatcher, ProteoformSlider proteoformSlider, TargetInfo targetInfo, ICandidateProteoform candidate, bool isDecoy)
        {
            // Limited purpose absolute mass search
            if (_searchParameters.AbsoluteMass)
            {
                var absoluteMassHit = ProcessProteoformAbsoluteMass(proteoformMatcher, targetInfo, candidate);

                // Null means no precursor was within tolerance, or nothing passed the filter.
                if (absoluteMassHit != null)
                {
                    targetInfo.AddHits(absoluteMassHit, isDecoy);
                }
            }
           
            // Biomarker search
            if (_searchParameters.Biomarker)
            {
                var proteoform = candidate.Proteoform;
                // Without BiomarkerIncludePtms, only proteoforms with no modifications and no
                // terminal modifications are slid.
                if (_searchParameters.BiomarkerIncludePtms || (!proteoform.Modifications.IsNotNullAndAny() && proteoform.NTerminalModification == null && proteoform.CTerminalModification == null))
                {
                    var biomarkerHits = ProcessProteoformBiomarker(proteoformMatcher, proteoformSlider, targetInfo, candidate);
                    targetInfo.AddHits(biomarkerHits, isDecoy);
                }
            }
        }

        /// <summary>
        /// Returns null rather than an empty list when nothing qualifies, which both callers test
        /// for.
        /// </summary>
        private IList<FragmentCoverage> ProcessProteoformAbsoluteMass(ProteoformMatcher proteoformMatcher, TargetInfo targetInfo, ICandidateProteoform candidate)
        {
            IList<FragmentCoverage> fragmentCoverages = null;

            var proteoform = candidate.Proteoform;
            // With precursors, every precursor whose mass fits the whole proteoform mass triggers
            // a full-length match, so one proteoform can yield a coverage per fitting precursor.
            // With no precursors, the proteoform is matched once without any mass check.
            if (targetInfo.Precursors.Count > 0)
            {
                for (int j = 0; j < targetInfo.Precursors.Count; j++)
                {
                    var precursor = targetInfo.Precursors[j];
                    // Only a result of 0 lets the precursor through. The fallback covers the case
                    // where _precursorTolerance is null, which RunSingleCandidate can reach
                    // without AbsoluteMass set.
                    if ((_precursorTolerance ?? _searchParameters.PrecursorWindowTolerance).IsWithinTolerance(proteoform.GetMass(precursor.MassType), precursor.Mass) == 0)
                    {
                        MatcherTargetInfo matcherTargetInfo;
                        if (_searchParameters.DeltaM)
                        {
                            // The difference uses the target's precursor mass type, while the
                            // tolerance test above uses each precursor's own mass type.
                            var massDifference = Utility.GetMassDifference(proteoform.GetMass(targetInfo.PrecursorMassType), precursor.Mass);

                            // Clone the matcher target info but with deltaMass applied to fragment masses
                            matcherTargetInfo = targetInfo.MatcherTargetInfo.ShallowCloneWithDeltaMFragments(massDifference.Difference);
                        }
                        else
                            matcherTargetInfo = targetInfo.MatcherTargetInfo;
                        
                        // The range 0 to Length-1 spans the full sequence. The whole precursor
                        // list is passed, not just the one that triggered the match.
                        var fragmentCoverage = proteoformMatcher.Match(matcherTargetInfo, candidate, 0, proteoform.Sequence.Length - 1, targetInfo.Precursors, SearchParameters.FragmentTolerance, _lambdaModel);

                        if (CheckFilter(fragmentCoverage))
                        {
                            AddHit(ref fragmentCoverages, fragmentCoverage);
                        }
                    }
                }
            }
            else
            {
                var fragmentCoverage = proteoformMatcher.Match(targetInfo.MatcherTargetInfo, candidate, 0, proteoform.Sequence.Length - 1, targetInfo.Precursors, SearchParameters.FragmentTolerance, _lambdaModel);

                if (CheckFilter(fragmentCoverage))
                {
                    AddHit(ref fragmentCoverages, fragmentCoverage);
                }
            }

            return fragmentCoverages;
        }

        /// <summary>
        /// Unlike the absolute-mass path, this never returns null, so its result goes to AddHits
        /// unchecked.
        /// </summary>
        private IList<FragmentCoverage> ProcessProteoformBiomarker(ProteoformMatcher proteoformMatcher, ProteoformSlider proteoformSlider, TargetInfo targetInfo, ICandidateProteoform candidate)
        {
            IList<FragmentCoverage> fragmentCoverages = new List<FragmentCoverage>();
            for (int j = 0; j < targetInfo.Precursors.Count; j++)
            {
                var precursor = targetInfo.Precursors[j];
                // Each slid range is matched against only the precursor that produced it.
                var oneElementPrecursors = new Collection<INeutralMassSummary> { precursor };
                // Every residue range the slider yields for this precursor mass is matched as a
                // sub-sequence from range.Min to range.Max.
                foreach (var range in proteoformSlider.Slide(candidate, precursor.Mass, SearchParameters.BiomarkerTolerance, targetInfo.PrecursorMassType, InformationProvider))
                {
                    var fragmentCoverage = proteoformMatcher.Match(targetInfo.MatcherTargetInfo, candidate, range.Min, range.Max, oneElementPrecursors, SearchParameters.FragmentTolerance, _lambdaModel, true);
                    if (CheckFilter(fragmentCoverage))
                    {
                        AddHit(ref fragmentCoverages, fragmentCoverage);
                    }
                }
            }
            return fragmentCoverages;
        }

        /// <summary>
        /// Rejects a null coverage, one with too few matched fragments, or one whose best hit
        /// probability score exceeds MaxPScoreAllowed. With a maximum of 1e-4, a minimum score of
        /// 1e-3 fails and 1e-6 passes.
        /// </summary>
        private bool CheckFilter(FragmentCoverage fragmentCoverage)
        {
            if (fragmentCoverage == null || fragmentCoverage.MatchingFragmentsCount < SearchParameters.MinimumMatchingFragments)
                return false;

            if (fragmentCoverage.Hits.Min(x => x.ProbabilityScore) > SearchParameters.MaxPScoreAllowed)
                return false;

            return true;
        }

        /// <summary>
        /// Creates the list lazily, so callers that start from null can still return null when
        /// nothing was added.
        /// </summary>
        private void AddHit(ref IList<FragmentCoverage> fragmentCoverages, FragmentCoverage fragmentCoverage)
        {
            if (fragmentCoverages == null)
                fragmentCoverages = new List<FragmentCoverage>() { fragmentCoverage };
            else
                fragmentCoverages.Add(fragmentCoverage);
        }

        /// <summary>
        /// Runs per target in a fixed order: modification hashes, deduplication, optional delta-M,
        /// E-values, optional lambdas, parsimony, then optional combining. This order means the
        /// later scores are computed over the deduplicated hit set.
        /// </summary>
        private void FinalProcessing(IEnumerable<TargetInfo> targetInfos)
        {
            foreach (var targetInfo in targetInfos)
            {
                SetModificationHash(targetInfo);
                RemoveDuplicateHits(targetInfo);
                if (SearchParameters.DeltaM)
                {
                    RunDeltaM(targetInfo, _lambdaModel);
                }
                
                CalculateEValues(targetInfo);

                if (_lambdaModel != null)
                {
                    CalculateLambdas(targetInfo, _lambdaModel);
                }

                CalculateHitParsimonyScores(targetInfo);

                if (_combineAmbiguousHits)
                {
                    CombineAmbiguousHits(targetInfo);
                }
            }
        }

        private TargetFragmentCoveragesPair GetTargetHitsPair(TargetInfo targetInfo)
        {
            // Decoy aggregates are computed only here, after the search. DecoyHits may be null,
            // which leaves the decoy hit list in the pair null.
            targetInfo.CalculateDecoyAggregates();

            var decoyInfo = new DecoyAggregates(targetInfo.DecoyHitCount, targetInfo.DecoySumScores, targetInfo.DecoySumLogScores);

            return new TargetFragmentCoveragesPair(targetInfo.Target, targetInfo.Hits.ToList(), decoyInfo, targetInfo.DecoyHits?.ToList());
        }

        private int GetTotalProteoformsInDatabase()
        {
            // A nonzero count given to the constructor takes precedence. Otherwise the provider is
            // queried on every call.
            if (_numberOfProteoformsInDatabase != 0)
            {
                return _numberOfProteoformsInDatabase;
            }
            return _candidateProteoformProvider.GetNumProteoformsInDatabase();
        }

        protected override ProteoformMatcher GetProteoformMatcher()
        {
            // A fresh matcher is built on each call, so each search run and each single-candidate
            // run gets its own.
            return new ProteoformMatcher(1, InformationProvider);
        }
    }
}
