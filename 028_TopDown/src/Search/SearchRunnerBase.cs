/*
 * Provides the shared engine for top-down searches. For each target it gathers precursor masses,
 * fragment masses, the ion types of each fragmentation method and a PScore into a TargetInfo, then
 * runs post-processing steps over that target's hits. These steps compute E-values, posterior and
 * lambda scores, parsimony, delta-M rematching, merging of ambiguous hits, modification hashes and
 * duplicate removal. Subclasses supply the ProteoformMatcher that produces hits. CreateTargetInfo
 * must run before the other steps, because they read the MatcherTargetInfo, PScore and
 * SortedFragments it fills. TargetInfo keeps target and decoy hits in separate collections sized
 * by MaxHitsPerTarget, and it accumulates decoy score totals as hits arrive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Quadruple;
using TopDown.Biochemistry;
using TopDown.InstrumentData;
using TopDown.Search;
using TopDown.Scoring;
using TopDown.Scoring.Lambda;
using TopDown.Tools;
using TopDown.Results;
using TopDown.Collections;
using TopDown.Statistics;
using TopDown.Database;
using TopDown.Interfaces;
using FragmentationMethod = TopDown.MassSpectrometry.IFragmentationMethod;
using IonType = TopDown.MassSpectrometry.IIonType;

namespace TopDown.Search
{
    /// <summary>
    /// This is the search runner base class, which is the engine that underlies a Search or a DeconvolutedSearch.
    /// </summary>
    public abstract class SearchRunnerBase
    {
        /// <summary>
        /// Each runner creates one instance of these helpers and reuses it in every call of
        /// CombineAmbiguousHits, CalculateHitParsimonyScores and RemoveDuplicateHits.
        /// </summary>
        protected FragmentCoverageMerger FragmentCoverageMerger = new FragmentCoverageMerger();
        protected HitParsimony HitParsimony = new HitParsimony();
        protected DuplicateHitRemover DuplicateHitRemover = new DuplicateHitRemover();

        /// <summary>
        /// Setup the base search runner with the <see cref="SearchParameters"/> and a <see cref="ICoreInformationProvider"/>.
        /// </summary>
        /// <param name="searchParameters"></param>
        /// <param name="informationProvider"></param>
        protected SearchRunnerBase(SearchParameters searchParameters, ICoreInformationProvider informationProvider)
        {
            // Both properties have private setters, so this constructor is the only place that
            // assigns them.
            SearchParameters = searchParameters;
            InformationProvider = informationProvider;
        }

        /// <summary>
        /// These are the <see cref="SearchParameters"/> used to control the search.
        /// </summary>
        public SearchParameters SearchParameters { get; private set; }

        /// <summary>
        /// This is the <see cref="ICoreInformationProvider"/> that provides core data used in the search.
        /// </summary>
        public ICoreInformationProvider InformationProvider { get; private set; }

        /// <summary>
        /// Get the collection of <see cref="IonType"/>s used in a <see cref="Target"/>, typically a <see cref="DeconvolutedTarget"/>.
        /// </summary>
        /// <param name="target"> the <see cref="Target"/> of interest</param>
        /// <returns> IEnumerable of all the <see cref="IonType"/>s used</returns>
        protected IEnumerable<IonType> GetIonTypes(Target target)
        {
            // A set is used so that each fragmentation method is looked up once, even when many
            // spectra share it. For example, two HCD spectra and one ETD spectrum give two ids.
            var fragmentationMethodIds = new HashSet<string>();

            foreach (var summary in target.GetFragmentationSpectra())
            {
                // The cast assumes every fragmentation summary is a Spectrum; any other type
                // throws InvalidCastException.
                var spectrum = (Spectrum) summary;
                // Spectra with no fragmentation method id are skipped and add no ion types.
                if (string.IsNullOrEmpty(spectrum.FragmentationMethodId))
                {
                    continue;
                }

                fragmentationMethodIds.Add(spectrum.FragmentationMethodId);
            }

            return GetIonTypes(fragmentationMethodIds);
        }
        
        /// <summary>
        /// Get the collection of <see cref="IonType"/> for the <see cref="FragmentationMethod"/> provided.
        /// </summary>
        /// <param name="fragmentationMethodIds"> FragmentationMethod ID used</param>
        /// <returns> IEnumerable of all the <see cref="IonType"/>s used</returns>
        protected IEnumerable<IonType> GetIonTypes(IEnumerable<string> fragmentationMethodIds)
        {
            // The results are collected in a list, not a set, so an ion type that two methods both
            // define appears twice.
            var ionTypeList = new List<IonType>();

            foreach (string fragmentationMethodId in fragmentationMethodIds)
            {
                ionTypeList.AddRange(InformationProvider.GetIonTypesByFragmentationMethodId(fragmentationMethodId));
            }

            return ionTypeList;
        }

        /// <summary>
        /// This creates and populates a <see cref="TargetInfo"/> for a single <see cref="Target"/>.
        /// </summary>
        /// <param name="target"> the <see cref="Target"/> to describe and store in the <see cref="TargetInfo"/></param>
        /// <param name="informationProvider"> the <see cref="ICoreInformationProvider"/> defining <see cref="IonType"/>, weights and other information needed</param>
        /// <param name="totalCandidates"></param>
        /// <returns> A populated <see cref="TargetInfo"/> instance</returns>
        protected TargetInfo CreateTargetInfo(Target target, ICoreInformationProvider informationProvider, int totalCandidates)
        {
            // Hits and decoy hits are capped at MaxHitsPerTarget. RankByCScore decides which score
            // AddHits uses as the ranking key.
            var targetInfo = new TargetInfo(SearchParameters.MaxHitsPerTarget, SearchParameters.RankByCScore) { Target = target };

            // Level 1 masses are the precursors. The mass type is taken from the first one, which
            // assumes all precursors share it. With no precursors, PrecursorMassType keeps its
            // default value.
            var precursors = new List<INeutralMassSummary>(target.GetNeutralMassesForLevel(1));
            if (precursors.Count > 0)
            {
                targetInfo.PrecursorMassType = precursors[0].MassType;
            }
            var precursorsArray = precursors.ToArray();
            targetInfo.Precursors = precursorsArray;

            var ionTypes = new HashSet<IonType>();
            var fragments = new List<INeutralMassSummary>();


            // Fragments come from every level 2 spectrum that has a fragmentation method id.
            // Spectra without an id contribute neither masses nor ion types.
            foreach (var fragmentationSpectrum in target.GetSpectraByLevel(2))
            {
                if (string.IsNullOrEmpty(fragmentationSpectrum.FragmentationMethodId))
                {
                    continue;
                }

                fragments.AddRange(target.GetNeutralMassesForSpectrum(fragmentationSpectrum));

                // This check repeats on each pass, but it always reads the first fragment
                // collected, so the earliest spectrum with fragments decides FragmentMassType.
                if (fragments.Count > 0)
                {
                    targetInfo.FragmentMassType = fragments.First().MassType;
                }
                // This is overwritten on each spectrum, so when methods differ, the last spectrum
                // with an id determines FragmentationMethod.
                targetInfo.FragmentationMethod = informationProvider.GetFragmentationMethod(fragmentationSpectrum.FragmentationMethodId);
                // The ion types of all methods are unioned into the set, so a type defined by
                // several methods is kept once.
                ionTypes.AddRange(InformationProvider.GetIonTypesByFragmentationMethodId(fragmentationSpectrum.FragmentationMethodId));
            }

            targetInfo.IonTypes = ionTypes.ToArray();
            targetInfo.Fragments = fragments;
            // This must follow the assignment of Fragments, because PrepareFragments copies
            // Fragments into SortedFragments. Parsimony later reads that sorted list.
            targetInfo.PrepareFragments();

            // Each fragment becomes an inferred mass. It is then expanded across the ion types and
            // up to MaximumFragmentIsotopeOffsets isotope offsets, using the fragment tolerance.
            var shiftedFragments = ShiftedFragments.CreateFromFragments(InformationProvider, fragments.Select(InferredMassFromSummary.Create), targetInfo.IonTypes, 
                targetInfo.FragmentMassType, SearchParameters.MaximumFragmentIsotopeOffsets, SearchParameters.FragmentTolerance, new ShiftedFragmentFactory());

            // With no fragments this falls back to 0, because Max throws on an empty sequence.
            var maxFragmentMass = fragments.Count > 0 ? fragments.Max(x => x.Mass) : 0;

            // The tolerance is evaluated at the largest fragment mass. The other PScore inputs are
            // the fragment count, the number of ion types, DeltaM and the total candidate count.
            var pscore = new PScore(fragments.Count, SearchParameters.FragmentTolerance.GetTolerance(maxFragmentMass), 
                targetInfo.IonTypes.Length, SearchParameters.DeltaM, totalCandidates);

            // The matcher receives the precursors, the shifted fragments and the PScore. It also
            // gets a fresh posterior score object, which CalculateLambdas and RemoveDuplicateHits
            // later read.
            targetInfo.MatcherTargetInfo = new MatcherTargetInfo(precursorsArray, targetInfo.PrecursorMassType, 
                shiftedFragments, targetInfo.FragmentMassType, targetInfo.FragmentationMethod, pscore, new PosteriorProbabilityScore());

            return targetInfo;
        }

        /// <summary>
        /// Calculate E-Values on the hits for this target.
        /// </summary>
        /// <param name="targetInfo"></param>
        protected void CalculateEValues(TargetInfo targetInfo)
        {
            // The PScore built in CreateTargetInfo converts each hit's probability score into an
            // E-value. Whether the hit is a biomarker hit is passed along as well.
            var pScore = targetInfo.MatcherTargetInfo.PScore;
            foreach (var fragmentCoverage in targetInfo.Hits)
            {
                foreach (var hit in fragmentCoverage.Hits)
                {
                    // Null entries in a coverage's hit list are skipped here and in the lambda
                    // loop.
                    if (hit != null)
                    {
                        hit.ExpectedValueScore = pScore.CalculateEValue(hit.ProbabilityScore, hit.IsBiomarkerHit);
                    }
                }
            }
        }

        /// <summary>
        /// Calculate the Lambda Scores for all the hits in a given target.
        /// </summary>
        /// <param name="targetInfo">
        ///     The <see cref="TargetInfo" /> instance holding the target hits we 
        ///     want to calculate Lambda for.
        /// </param>
        /// <param name="lambdaModel">
        ///     The statistical model used to calculate lambda.
        /// </param>
        protected void CalculateLambdas(TargetInfo targetInfo, LambdaModel lambdaModel)
        {
            // With no q-value calculator, LambdaConfidenceScore stays as -log10 of the posterior
            // probability.
            QValueCalculator qValueCalculator = null;
            CalculateLambdas(targetInfo.MatcherTargetInfo, lambdaModel, targetInfo.Hits, qValueCalculator);
        }

        protected void CalculateLambdas(MatcherTargetInfo matcherTargetInfo, LambdaModel lambdaModel, IEnumerable<FragmentCoverage> fragmentCoverages)
        {
            CalculateLambdas(matcherTargetInfo, lambdaModel, fragmentCoverages, null);
        }

        /// <summary>
        /// For each non-null hit, this fills the posterior probability, its complement, the CScore,
        /// the lambda score and the confidence score, all from the hit's quad-precision likelihood.
        /// </summary>
        protected void CalculateLambdas(MatcherTargetInfo matcherTargetInfo, LambdaModel lambdaModel, IEnumerable<FragmentCoverage> fragmentCoverages, QValueCalculator qValueCalculator)
        {
            var posteriorProbabilityScore = matcherTargetInfo.PosteriorProbabilityScore;

            foreach (var fragmentCoverage in fragmentCoverages)
            {
                foreach (var hit in fragmentCoverage.Hits)
                {
                    if (hit == null) continue;

                    var postProb = posteriorProbabilityScore.ComputePostProbability(hit.LikelihoodQuad, 1);
                    hit.PosteriorProbability = postProb;
                    // This is a base-10 negative log, so a posterior of 0.01 gives a confidence
                    // score of 2.
                    hit.LambdaConfidenceScore = -MathUtility.Log(postProb, (Quad)10L);

                    var oneMinusPostProb = posteriorProbabilityScore.ComputeOneMinusPostProb(hit.LikelihoodQuad, 1);
                    hit.OneMinusPosteriorProbability = oneMinusPostProb;
                    // The CScore is computed from the separately calculated one-minus-posterior
                    // value, not from 1 - postProb.
                    hit.CScore = lambdaModel.CalculateCScore(oneMinusPostProb);

                    hit.LambdaScore = -MathUtility.Log(posteriorProbabilityScore.CalculateLambda(postProb, 1), (Quad)10L);

                    // When a calculator is given, it overwrites the confidence score with its
                    // posterior for -log10 of ProbabilityScore. For example, a ProbabilityScore of
                    // 1e-5 is looked up as 5.
                    if (qValueCalculator != null)
                    {
                        var score = -Math.Log10(hit.ProbabilityScore);
                        hit.LambdaConfidenceScore = qValueCalculator.PostProb(score);
                    }
                }
            }
        }

        /// <summary>
        /// This runs hit parsimony over the hits and decoy hits of a given target.
        /// </summary>
        /// <param name="targetInfo"></param>
        protected void CalculateHitParsimonyScores(TargetInfo targetInfo)
        {
            // Parsimony uses SortedFragments, so PrepareFragments must have run first. Both target
            // and decoy hits are passed in together.
            HitParsimony.Run(targetInfo.SortedFragments, targetInfo.Hits, targetInfo.DecoyHits, SearchParameters.RankByCScore);
        }

        protected void RunDeltaM(TargetInfo targetInfo, LambdaModel lambdaModel)
        {
            // Without precursors, the hit collections are left untouched.
            if (targetInfo.Precursors.Count > 0)
            {
                // regenerate proteoform hits to contain non 0 delta M proteoforms
                var hits = targetInfo.Hits.ToList();
                // The snapshot above is taken before clearing, because the loop re-adds into the
                // same collection. Hits with a mass difference of 0 are not re-added, so they are
                // dropped.
                targetInfo.Hits.Clear();
                foreach (var fragmentCoverage in hits)
                {
                    foreach (var hit in fragmentCoverage.Hits)
                    {
                        if (hit.MassDifferenceDaltons != 0)
                        {
                            // The matcher is cloned with fragments shifted by the hit's mass
                            // difference. The proteoform is then rematched over its full sequence,
                            // from index 0 to Length - 1.
                            var proteoform = hit.Proteoform.Proteoform;
                            if (proteoform == null)
                            {
                                throw new InvalidDataException("Could not cast to Proteoform");
                            }
                            var matcherTargetInfo = targetInfo.MatcherTargetInfo.ShallowCloneWithDeltaMFragments(hit.MassDifferenceDaltons);

                            var candidateProteoform = CandidateProteoform.Create(proteoform, InformationProvider);

                            var f = GetProteoformMatcher().Match(matcherTargetInfo, candidateProteoform,
                                0, proteoform.Sequence.Length - 1, targetInfo.Precursors, 
                                SearchParameters.FragmentTolerance, lambdaModel, hit.IsBiomarkerHit);
                            // The new coverage is added as a target hit. AddHits ignores a null
                            // result.
                            targetInfo.AddHit(f, false);
                        }

                    }
                }

                // regenerate decoy hits to contain non 0 delta M proteoforms
                var hits2 = targetInfo.DecoyHits.ToList();
                // The decoy aggregates are zeroed because the decoy set is being rebuilt. The All
                // totals are not zeroed here, and the decoy adds below increase them again.
                targetInfo.DecoyHitCount = 0;
                targetInfo.DecoySumScores = 0;
                targetInfo.DecoySumLogScores = 0;
                targetInfo.DecoyHits.Clear();
                foreach (var fragmentCoverage in hits2)
                {
                    foreach (var hit in fragmentCoverage.Hits)
                    {
                        if (hit.MassDifferenceDaltons != 0)
                        {
                            var proteoform = hit.Proteoform.Proteoform;
                            if (proteoform == null)
                            {
                                throw new InvalidDataException("Could not cast to Proteoform");
                            }
                            var matcherTargetInfo = targetInfo.MatcherTargetInfo.ShallowCloneWithDeltaMFragments(hit.MassDifferenceDaltons);

                            var candidateProteoform = CandidateProteoform.Create(proteoform, InformationProvider);

                            var f = GetProteoformMatcher().Match(matcherTargetInfo, candidateProteoform,
                                0, proteoform.Sequence.Length - 1, targetInfo.Precursors, 
                                SearchParameters.FragmentTolerance, lambdaModel, hit.IsBiomarkerHit);
                            // Rematched decoys go back into DecoyHits through AddHit, which
                            // updates the decoy All totals.
                            targetInfo.AddHit(f, true);
                        }

                    }
                }
            }
        }
        /// <summary>
        /// Each subclass supplies the matcher that RunDeltaM uses to rematch proteoforms.
        /// </summary>
        protected abstract ProteoformMatcher GetProteoformMatcher();

        /// <summary>
        /// Merges <see cref="FragmentCoverage"/>s for ambiguous peptide or proteoform matches into a single <see cref="FragmentCoverage"/> with multiple hits.
        /// </summary>
        /// <param name="targetInfo"></param>
        protected void CombineAmbiguousHits(TargetInfo targetInfo)
        {
            // After the merge the collection is cleared and refilled through AddHits. This
            // recomputes each coverage's ranking key and Target, and the per-target cap still
            // applies.
            var combined = FragmentCoverageMerger.Merge(targetInfo.Hits);
            targetInfo.Hits.Clear();
            targetInfo.AddHits(combined, false);
        }

        /// <summary>
        ///     Set the hash code of each proteoform hit of the <see cref="TargetInfo" /> from
        ///     its modifications, where it is not set yet.
        /// </summary>
        /// <param name="targetInfo"></param>
        protected void SetModificationHash(TargetInfo targetInfo)
        {
            foreach (var fragmentCoverage in targetInfo.Hits)
            {
                foreach (var hit in fragmentCoverage.Hits)
                {
                    var proteoform = hit;
                    // An existing hash is kept. Only hits without one get a hash built from their
                    // proteoform's modifications.
                    if (proteoform.HashCode == null)
                    {
                        proteoform.HashCode = ProteomicsUtility.CreateHashFromModifications(proteoform.Proteoform.Proteoform.Modifications);
                    }
                }
            }
        }

        /// <summary>
        /// Remove any <see cref="FragmentCoverage"/> instances around identical mass-mod isoforms.  The best scoring one will be kept and the rest removed.
        /// </summary>
        /// <param name="targetInfo"></param>
        protected void RemoveDuplicateHits(TargetInfo targetInfo)
        {
            // The remover keeps the best-scoring coverage among identical mass-mod isoforms and
            // ranks by CScore when the flag is set. The survivors are then re-added as target
            // hits.
            var proteoforms = DuplicateHitRemover.RemoveDuplicateHits(targetInfo.Hits, targetInfo.MatcherTargetInfo.PosteriorProbabilityScore, SearchParameters.RankByCScore);
            targetInfo.Hits.Clear();
            targetInfo.AddHits(proteoforms, false);
        }

        public event EventHandler<ProgressUpdatedEventArgs> ProgressUpdated;

        /// <summary>
        /// Lets subclasses skip building progress data when nothing is subscribed.
        /// </summary>
        protected bool IsSomeoneListeningToProgress()
        {
            return ProgressUpdated != null;
        }

        /// <summary>
        /// For example, UpdateProgress(5, 20) raises one event carrying 5 and 20. Nothing happens
        /// if there are no handlers.
        /// </summary>
        protected void UpdateProgress(int progress, int total)
        {
            if (ProgressUpdated != null)
            {
                var args = new ProgressUpdatedEventArgs(progress, total);
                ProgressUpdated(this, args);
            }
        }

        /// <summary>
        /// Holds the per-target state that is built once by CreateTargetInfo and then passed
        /// through the scoring and filtering steps.
        /// </summary>
        protected class TargetInfo
        {
            public TargetInfo(int maxHitsPerTarget, bool rankByCScore)
            {
                _rankByCScore = rankByCScore;
                // Both collections have the same capacity, MaxHitsPerTarget, and each is keyed by
                // a double score.
                Hits = new LowestNCollection<double, FragmentCoverage>(maxHitsPerTarget);
                DecoyHits = new LowestNCollection<double, FragmentCoverage>(maxHitsPerTarget);
                _decoyLowestScore = null;
            }

            public Target Target { get; set; }

            public IList<INeutralMassSummary> Precursors { get; set; }

            public MassType PrecursorMassType { get; set; }

            /// <summary>
            /// This stays null until PrepareFragments runs.
            /// </summary>
            public List<INeutralMassSummary> SortedFragments { get; set; }

            public IEnumerable<INeutralMassSummary> Fragments { get; set; }
            public MassType FragmentMassType { get; set; }
            public FragmentationMethod FragmentationMethod { get; set; }

            public IonType[] IonTypes { get; set; }

            public MatcherTargetInfo MatcherTargetInfo { get; set; }

            public IBestNCollection<double, FragmentCoverage> Hits { get; set; }

            public IBestNCollection<double, FragmentCoverage> DecoyHits { get; set; }

            /// <summary>
            /// These decoy totals cover only the retained decoys. They are filled by
            /// CalculateDecoyAggregates and zeroed in RunDeltaM.
            /// </summary>
            private double _decoySumScores;
            public double DecoySumScores { get { return _decoySumScores; } set { _decoySumScores = value; } }

            private double _decoySumLogScores;
            public double DecoySumLogScores { get { return _decoySumLogScores; } set { _decoySumLogScores = value; } }

            private int _decoyHitCount;
            public int DecoyHitCount { get { return _decoyHitCount; } set { _decoyHitCount = value; } }

            /// <summary>
            /// The All totals are filled in AddHits for every decoy ever added, including decoys
            /// the capped collection later discards.
            /// </summary>
            private double _decoySumAllScores;
            public double DecoySumAllScores { get { return _decoySumAllScores; } }

            private double _decoySumAllLogScores;
            public double DecoySumAllLogScores { get { return _decoySumAllLogScores; } }

            private int _decoyAllHitCount;
            public int DecoyAllHitCount { get { return _decoyAllHitCount; } }

            /// <summary>
            /// This stays null until CalculateDecoyAggregates finds a decoy with a positive -log10
            /// score, which means a ProbabilityScore below 1.
            /// </summary>
            private double? _decoyLowestScore;
            public double? DecoyLowestScore
            {
                get { return _decoyLowestScore; }
            }

            private readonly bool _rankByCScore;

            #region Public Methods

            /// <summary>
            /// Sorting a copy leaves Fragments in its original order.
            /// </summary>
            public void PrepareFragments()
            {
                SortedFragments = new List<INeutralMassSummary>(Fragments);
                Utility.SortByMass(SortedFragments);
            }

            public MassType GetFragmentMassType()
            {
                return FragmentMassType;
            }

            public bool HasPrecursors()
            {
                return Precursors.Count > 0;
            }

            /// <summary>
            /// The mass window is widened by the tolerance on both sides, and each precursor is a
            /// zero-width range. For example, min 1000, max 1010 and tolerance 0.5 give 999.5 to
            /// 1010.5, so a precursor at 1010.3 overlaps.
            /// </summary>
            public bool Overlaps(double minMass, double maxMass, double tolerance)
            {
                Range rangeAll = new Range(minMass - tolerance, maxMass + tolerance);
                // Each precursor is cast to NeutralMass, so a summary of another type throws.
                foreach (NeutralMass precursorMass in Precursors)
                {
                    Range rangePre = new Range(precursorMass.Mass, precursorMass.Mass);
                    if (rangeAll.DoesRangeOverlap(rangePre))
                    {
                        return true;
                    }
                }

                return false;
            }

            public void AddHit(FragmentCoverage hit, bool isDecoy)
            {
                // Wraps the single hit so it goes through the same null check, key and decoy
                // bookkeeping as AddHits.
                AddHits(new[] { hit }, isDecoy);
            }

            public void AddHits(IEnumerable<FragmentCoverage> hits, bool isDecoy)
            {
                var collection = isDecoy ? DecoyHits : Hits;
                if (hits != null)
                {
                    foreach (var hit in hits)
                    {
                        if (hit == null) continue;
                        // Each added coverage is stamped with this target, overwriting any earlier
                        // value.
                        hit.Target = Target;

                        // The key is the smallest score among the coverage's hits. For example,
                        // hits at 1e-4 and 1e-6 give 1e-6. With RankByCScore the lambda likelihood
                        // is used instead of the probability score.
                        var prob = _rankByCScore ? hit.Hits.Min(x => x.LambdaLikelihoodScore) : hit.Hits.Min(x => x.ProbabilityScore);

                        collection.Add(prob, hit);
                        if (isDecoy)
                        {
                            foreach (var result in hit.Hits)
                            {
                                // Only positive -log10 scores, that is probabilities below 1, are
                                // counted. For example, 1e-3 adds 3 to the sum and ln 3 (about
                                // 1.0986) to the log sum.
                                var score = -Math.Log10(result.ProbabilityScore);
                                if (score > 0)
                                {
                                    // The adds and the count use atomic operations, so concurrent
                                    // AddHits calls do not lose updates.
                                    Utility.AtomicDoubleAdd(ref _decoySumAllScores, score);
                                    Utility.AtomicDoubleAdd(ref _decoySumAllLogScores, Math.Log(score));
                                    Interlocked.Increment(ref _decoyAllHitCount);
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Walks the retained decoys and adds to the current totals rather than replacing them.
            /// A second call without a reset therefore counts every decoy again.
            /// </summary>
            public void CalculateDecoyAggregates()
            {
                foreach (FragmentCoverage coverage in DecoyHits)
                {
                    foreach (Hit hit in coverage.Hits)
                    {
                        if (hit == null) continue;
                        var score = -Math.Log10(hit.ProbabilityScore);
                        if (score > 0)
                        {
                            Utility.AtomicDoubleAdd(ref _decoySumScores, score);
                            Utility.AtomicDoubleAdd(ref _decoySumLogScores, Math.Log(score));
                            // The lowest raw ProbabilityScore among the counted decoys is tracked,
                            // which is the best-scoring decoy.
                            if (!_decoyLowestScore.HasValue || hit.ProbabilityScore < _decoyLowestScore)
                            {
                                _decoyLowestScore = hit.ProbabilityScore;
                            }
                            _decoyHitCount++;
                        }
                    }
                }
            }

            #endregion
        }
    }
}
