/*
 * Runs a top-down database search. For each target it builds matcher input from level-1 precursor
 * masses and level-2 fragment masses, pulls candidate proteoforms from the provider factory, and
 * scores each one with a ProteoformMatcher. Matches are then filtered, given E-values and
 * collected into a bounded collection per target. RunSearch over many targets runs serially when
 * ParallelOptions is null and through Parallel.ForEach otherwise, reporting progress after each
 * target. Each precursor is searched in absolute-mass mode, biomarker mode or both, as
 * SearchParameters selects, while RunSearchOnPrecursor and RunSingleCandidate reuse the same
 * helpers for one precursor or one given proteoform.
 */
using MathNet.Numerics.LinearAlgebra.Double;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TopDown.Biochemistry;
using TopDown.Collections;
using TopDown.Database;
using TopDown.InstrumentData;
using TopDown.Interfaces;
using TopDown.Proteomics;
using FragmentationMethod = TopDown.MassSpectrometry.IFragmentationMethod;
using IonType = TopDown.MassSpectrometry.IIonType;
using TopDown.Results;
using TopDown.Scoring;
using TopDown.Scoring.Lambda;
using TopDown.Search;
using TopDown.SpectralProcessing;
using TopDown.Tools;

namespace TopDown.BasicSearch
{
    public class ProSightSearchRunner : SearchRunnerBase, ISearchRunner, INotifyProgressUpdated
    {
        /// <summary>
        /// May be null. When it is null, the lambda step after collecting hits is skipped, and the
        /// null is still passed into every Match call.
        /// </summary>
        LambdaModel _lambdaModel;
        ICandidateProteoformProviderFactory _providerFactory;
        /// <summary>
        /// Null selects the serial loop in RunSearch; any other value switches to Parallel.ForEach
        /// with these options.
        /// </summary>
        ParallelOptions _parallelOptions;

        public ProSightSearchRunner(SearchParameters searchParameters,
            ICandidateProteoformProviderFactory providerFactory,
            ICoreInformationProvider informationProvider,
            LambdaModel lambdaModel,
            ParallelOptions parallelOptions = null)
            : base(searchParameters, informationProvider)
        {
            ProviderFactory = providerFactory;
            LambdaModel = lambdaModel;
            ParallelOptions = parallelOptions;
        }

        public ICandidateProteoformProviderFactory ProviderFactory
        {
            get { return _providerFactory; }
            private set { _providerFactory = value; }
        }

        public LambdaModel LambdaModel
        {
            get { return _lambdaModel; }
            private set { _lambdaModel = value; }
        }

        public ParallelOptions ParallelOptions
        {
            get { return _parallelOptions; }
            private set { _parallelOptions = value; }
        }

        public IEnumerable<TargetFragmentCoveragesPair> RunSearch(IEnumerable<Target> targets)
        {
            List<TargetFragmentCoveragesPair> results = new List<TargetFragmentCoveragesPair>();
            // Fetched once and passed into each target's PScore, so E-values for all targets use
            // the same database size.
            int totalCandidates = _providerFactory.GetNumberOfCandidatesInDatabase();
            // Materialized once, so Count and the loop work on the same list rather than
            // re-enumerating the caller's sequence.
            targets = targets.ToList();
            int progress = 0;
            int totalTargets = targets.Count();

            if (ParallelOptions == null)
            {
                foreach (Target target in targets)
                {
                    MatcherTargetInfo targetInfo = CreateTargetInfo(target, InformationProvider, totalCandidates);
                    // Targets without usable fragment masses are skipped but still advance
                    // progress, so progress reaches totalTargets.
                    if (targetInfo.FragmentCount != 0)
                    {
                        ICollection<FragmentCoverage> targetResults = RunSearch(targetInfo);
                        results.Add(new TargetFragmentCoveragesPair(target, targetResults));
                    }
                    UpdateProgress(++progress, totalTargets);
                }
            }
            else
            {
                // A ConcurrentBag lets several workers add at once. The drained order does not
                // follow the input order of targets.
                ConcurrentBag<TargetFragmentCoveragesPair> bagResults = new ConcurrentBag<TargetFragmentCoveragesPair>();

                Parallel.ForEach(targets, ParallelOptions, target =>
                {
                    MatcherTargetInfo targetInfo = CreateTargetInfo(target, InformationProvider, totalCandidates);
                    if (targetInfo.FragmentCount > 0)
                    {
                        ICollection<FragmentCoverage> targetResults = RunSearch(targetInfo);
                        bagResults.Add(new TargetFragmentCoveragesPair(target, targetResults));
                    }
                    // Interlocked keeps the shared counter exact while several workers increment
                    // it.
                    Interlocked.Increment(ref progress);
                    UpdateProgress(progress, totalTargets);
                });

                TargetFragmentCoveragesPair thing;
                while (bagResults.TryTake(out thing))
                    results.Add(thing);
            }

            return results;
        }

        public TargetFragmentCoveragesPair RunSearchOnPrecursor(Target target, INeutralMassSummary precursor)
        {
            // Uses a fresh matcher, slider and collection for this one precursor. totalCandidates
            // still comes from the whole database, so E-values match a full search.
            ProteoformMatcher fragmentMatcher = new ProteoformMatcher(1, InformationProvider);
            ProteoformSlider slider = new ProteoformSlider();
            IBestNCollection<double, FragmentCoverage> fragmentCoverages = GetFragmentCoveragesCollection();
            int totalCandidates = _providerFactory.GetNumberOfCandidatesInDatabase();

            MatcherTargetInfo targetInfo = CreateTargetInfo(target, InformationProvider, totalCandidates);
            RunSinglePrecursor(targetInfo, precursor, fragmentMatcher, slider, fragmentCoverages);

            return new TargetFragmentCoveragesPair(target, fragmentCoverages.ToList());
        }

        public FragmentCoverage RunSingleCandidate(Target target, ChemicalProteoform proteoform)
        {
            // A candidate count of 1 sizes the PScore for a single candidate. SingleOrDefault
            // yields null when the target has no level-1 mass and throws when it has more than
            // one.
            MatcherTargetInfo targetInfo = CreateTargetInfo(target, InformationProvider, 1);
            ProteoformMatcher fragmentMatcher = new ProteoformMatcher(1, InformationProvider);
            IBestNCollection<double, FragmentCoverage> fragmentCoverages = GetFragmentCoveragesCollection();
            INeutralMassSummary precursor = InferredMassFromSummary.GetSummary(targetInfo.Precursors.SingleOrDefault());

            // The candidate is scored in absolute-mass mode whatever SearchParameters.AbsoluteMass
            // says. If the filter rejects the match, nothing is added and null is returned.
            ICandidateProteoform candidate = CandidateProteoform.CreateWithoutBiologicalInfo(proteoform, InformationProvider);
            ProcessProteoformAbsoluteMass(precursor, fragmentMatcher, targetInfo, candidate, fragmentCoverages);

            return fragmentCoverages.SingleOrDefault();
        }

        /// <summary>
        /// Mass types default to monoisotopic and are taken from the first precursor and the first
        /// fragment when these exist. Level-2 spectra with no fragmentation method id are ignored.
        /// Fragments and ion types are merged across the remaining spectra, while the fragmentation
        /// method kept is the one from the last such spectrum.
        /// </summary>
        MatcherTargetInfo CreateTargetInfo(Target target, ICoreInformationProvider informationProvider, int totalCandidates)
        {
            List<INeutralMassSummary> intactMasses = new List<INeutralMassSummary>(target.GetNeutralMassesForLevel(1));
            MassType precursorMassType = MassType.Monoisotopic;
            MassType fragmentMassType = MassType.Monoisotopic;
            if (intactMasses.Count > 0)
                precursorMassType = intactMasses[0].MassType;
            INeutralMassSummary[] precursors = intactMasses.ToArray();

            HashSet<IonType> ionTypeHash = new HashSet<IonType>();
            List<INeutralMassSummary> fragments = new List<INeutralMassSummary>();
            FragmentationMethod fragmentationMethod = null;
            foreach (ISpectrumSummary spectrumSummary in target.GetSpectraByLevel(2))
            {
                if (string.IsNullOrEmpty(spectrumSummary.FragmentationMethodId))
                    continue;
                fragments.AddRange(target.GetNeutralMassesForSpectrum(spectrumSummary));
                if (fragments.Count > 0)
                    fragmentMassType = fragments.First().MassType;

                fragmentationMethod = informationProvider.GetFragmentationMethod(spectrumSummary.FragmentationMethodId);
                ionTypeHash.AddRange(InformationProvider.GetIonTypesByFragmentationMethodId(spectrumSummary.FragmentationMethodId));
            }

            IonType[] ionTypes = ionTypeHash.ToArray();
            ShiftedFragments shiftedFragments = ShiftedFragments
                .CreateFromFragments(InformationProvider, fragments.Select(InferredMassFromSummary.Create), ionTypes, fragmentMassType,
                    SearchParameters.MaximumFragmentIsotopeOffsets, SearchParameters.FragmentTolerance, new ShiftedFragmentFactory());
            // Zero when there are no fragments, so Max is never called on an empty list. The
            // tolerance at the largest fragment mass feeds PScore; for example, fragments of 500,
            // 1200 and 8000 use the tolerance at 8000.
            var maxFragmentMass = fragments.Count > 0 ? fragments.Max(x => x.Mass) : 0;

            PScore pscore = new PScore(fragments.Count, SearchParameters.FragmentTolerance.GetTolerance(maxFragmentMass), ionTypes.Length, SearchParameters.DeltaM, totalCandidates);

            return new MatcherTargetInfo(precursors, precursorMassType, shiftedFragments, fragmentMassType, fragmentationMethod, pscore, new PosteriorProbabilityScore());
        }

        ICollection<FragmentCoverage> RunSearch(MatcherTargetInfo targetInfo)
        {
            ProteoformMatcher proteoformMatcher = GetProteoformMatcher();
            ProteoformSlider proteoformSlider = new ProteoformSlider();
            IBestNCollection<double, FragmentCoverage> fragmentCoverages = GetFragmentCoveragesCollection();

            // With no precursor masses the search still runs once with a null precursor. That
            // allows only the absolute-mass path, over an unrestricted monoisotopic provider.
            if (targetInfo.Precursors.Length > 0)
                foreach (INeutralMassSummary precursor in targetInfo.Precursors)
                    RunSinglePrecursor(targetInfo, precursor, proteoformMatcher, proteoformSlider, fragmentCoverages);
            else
                RunSinglePrecursor(targetInfo, null, proteoformMatcher, proteoformSlider, fragmentCoverages);

            // Lambdas are computed only over the hits the collection kept, after every precursor
            // has been searched.
            var result = fragmentCoverages.ToList();
            if(_lambdaModel != null)
                CalculateLambdas(targetInfo, _lambdaModel, result);
            return result;
        }

        IBestNCollection<double, FragmentCoverage> GetFragmentCoveragesCollection()
        {
            // Capacity is MaxHitsPerTarget; the keys come from AddHit.
            return new LowestNCollection<double, FragmentCoverage>(SearchParameters.MaxHitsPerTarget);
        }

        void RunSinglePrecursor(MatcherTargetInfo targetInfo, INeutralMassSummary precursor,
            ProteoformMatcher proteoformMatcher, ProteoformSlider proteoformSlider,
            IBestNCollection<double, FragmentCoverage> fragmentCoverages)
        {
            // Absolute and biomarker modes are independent flags. When both are set, each
            // precursor is searched twice and the hits from both modes share one collection.
            if (SearchParameters.AbsoluteMass)
            {
                ICandidateProteoformProvider absoluteProvider = null;
                if (precursor != null)
                    absoluteProvider = _providerFactory.GetProvider(precursor.Mass, precursor.MassType, SearchParameters.PrecursorWindowTolerance);
                else
                    absoluteProvider = _providerFactory.GetProvider(MassType.Monoisotopic);
                absoluteProvider = new CandidateProteoformFilter(absoluteProvider, SearchParameters.ModificationList);

                // Only the forward member of each forward/decoy pair is scored.
                foreach (ICandidateProteoformForwardDecoyPair pair in absoluteProvider.GetCandidateProteoforms(InformationProvider))
                    ProcessProteoformAbsoluteMass(precursor, proteoformMatcher, targetInfo, pair.Forward, fragmentCoverages);
            }

            // Biomarker mode needs a precursor mass to slide against, so it is skipped for the
            // null precursor.
            if (SearchParameters.Biomarker && precursor != null)
            {
                ICandidateProteoformProvider biomarkerProvider = _providerFactory.GetProvider(precursor.MassType);
                // When PTMs are excluded, an empty collection is given to the filter as the
                // allowed modifications.
                if (SearchParameters.BiomarkerIncludePtms)
                    biomarkerProvider = new CandidateProteoformFilter(biomarkerProvider, SearchParameters.ModificationList);
                else
                    biomarkerProvider = new CandidateProteoformFilter(biomarkerProvider, new System.Collections.ObjectModel.Collection<IModificationIdentifier>());

                foreach (ICandidateProteoformForwardDecoyPair pair in biomarkerProvider.GetCandidateProteoforms(InformationProvider))
                    ProcessProteoformBiomarker(precursor, proteoformMatcher, proteoformSlider, targetInfo, pair.Forward, fragmentCoverages);
            }
        }

        void ProcessProteoformAbsoluteMass(INeutralMassSummary precursor, ProteoformMatcher proteoformMatcher, MatcherTargetInfo targetInfo, ICandidateProteoform candidate, IBestNCollection<double, FragmentCoverage> fragmentCoverages)
        {
            IResultChemicalProteoform proteoform = candidate.Proteoform;

            MatcherTargetInfo targetInfo2;
            // With DeltaM on, the fragments are shifted by the difference between the candidate's
            // mass and the observed precursor mass. The shift is applied on a shallow clone, so
            // the shared targetInfo is unchanged for the next candidate.
            if (SearchParameters.DeltaM && precursor != null)
            {
                MassDifference difference = Utility.GetMassDifference(proteoform.GetMass(targetInfo.PrecursorMassType), precursor.Mass);
                targetInfo2 = targetInfo.ShallowCloneWithDeltaMFragments(difference.Difference);
            }
            else
            {
                targetInfo2 = targetInfo;
            }

            // Matches the whole sequence, from index 0 to the last residue, and passes all of the
            // target's precursors rather than only the one that selected this candidate.
            FragmentCoverage fragmentCoverage = proteoformMatcher.Match(targetInfo2, candidate, 0, proteoform.Sequence.Length - 1,
                targetInfo.Precursors, SearchParameters.FragmentTolerance, _lambdaModel, false);
            if (!CheckFilter(fragmentCoverage))
                return;

            // E-values are computed only for matches that passed the filter, just before they are
            // ranked.
            PostProcessing(targetInfo, fragmentCoverage);
            AddHit(fragmentCoverages, fragmentCoverage);
        }

        void ProcessProteoformBiomarker(INeutralMassSummary precursor, ProteoformMatcher proteoformMatcher, ProteoformSlider proteoformSlider, MatcherTargetInfo targetInfo, ICandidateProteoform candidate, IBestNCollection<double, FragmentCoverage> fragmentCoverages)
        {
            // Biomarker matching receives only this precursor, whereas absolute mode passes all of
            // them.
            ICollection<INeutralMassSummary> singlePrecursor = new System.Collections.ObjectModel.Collection<INeutralMassSummary> { precursor };

            // Each IntRange gives the start and end residue indices for Match, and every range
            // that passes the filter adds a separate hit.
            foreach (IntRange range in proteoformSlider.Slide(candidate, precursor.Mass, SearchParameters.BiomarkerTolerance, targetInfo.PrecursorMassType, InformationProvider))
            {
                FragmentCoverage fragmentCoverage = proteoformMatcher.Match(targetInfo, candidate, range.Min, range.Max, singlePrecursor, SearchParameters.FragmentTolerance, _lambdaModel, true);
                if (!CheckFilter(fragmentCoverage))
                    continue;

                PostProcessing(targetInfo, fragmentCoverage);
                AddHit(fragmentCoverages, fragmentCoverage);
            }
        }

        void AddHit(IBestNCollection<double, FragmentCoverage> fragmentCoverages, FragmentCoverage fragmentCoverage)
        {
            double value;
            // The ranking key is LambdaLikelihoodScore when RankByCScore is set and the PScore
            // otherwise. Single requires each coverage to hold exactly one hit and throws if it
            // holds none or several.
            if (SearchParameters.RankByCScore)
                value = fragmentCoverage.Hits.Single().LambdaLikelihoodScore;
            else
                value = fragmentCoverage.Hits.Single().ProbabilityScore;

            fragmentCoverages.Add(value, fragmentCoverage);
        }

        bool CheckFilter(FragmentCoverage fragmentCoverage)
        {
            // Null matches and matches with fewer than MinimumMatchingFragments fragments are
            // dropped first. Then the smallest PScore must be at most MaxPScoreAllowed; for
            // example, a limit of 1e-4 keeps 3e-5 and drops 2e-3.
            if (fragmentCoverage == null || fragmentCoverage.MatchingFragmentsCount < SearchParameters.MinimumMatchingFragments)
                return false;

            var min = fragmentCoverage.Hits.Min(x => x.ProbabilityScore);

            return min <= SearchParameters.MaxPScoreAllowed;
        }

        void PostProcessing(MatcherTargetInfo targetInfo, FragmentCoverage fragmentCoverage)
        {
            CalculateEValues(targetInfo.PScore, fragmentCoverage);
        }

        protected void CalculateEValues(PScore pScore, FragmentCoverage fragmentCoverage)
        {
            // Null hits are skipped. Every other hit gets an E-value computed from its own PScore,
            // with IsBiomarkerHit passed along.
            foreach (Hit hit in fragmentCoverage.Hits)
                if (hit != null)
                    hit.ExpectedValueScore = pScore.CalculateEValue(hit.ProbabilityScore, hit.IsBiomarkerHit);
        }

        /// <summary>
        /// A new matcher is built on every call, so each per-target search, including the parallel
        /// ones, works with its own instance.
        /// </summary>
        protected override ProteoformMatcher GetProteoformMatcher()
        {
            return new ProteoformMatcher(1, InformationProvider);
        }
    }
}
