/*
 * Estimates false discovery rates for forward search hits against decoy hits at four aggregation
 * levels: first within each search, then across all searches. For each result set, hits are
 * grouped by individual hit, proteoform, isoform and entry accession, and each group is collapsed
 * to one representative wrapper with a score set by the configured aggregate type. Decoy group
 * scores feed the injected q-value calculator, which gives local p- and q-values for the forward
 * groups. Local q-values from all searches are then merged per level into global q-values,
 * duplicate confidences on each wrapper are collapsed, and wrappers are filtered by a global
 * cutoff. Each stage mutates the same FdrResult objects, so the call order in CalculateFdr must be
 * kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.Collections;
using TopDown.Reporting.Statistics;
using TopDown.Tools;
using TopDown.ResultReport;
using TopDown.Results;

namespace TopDown.Reporting
{
    public class FdrCalculator
    {
        /// <summary>
        /// Turns forward score pairs plus a per-level list of decoy scores into p-values, q-values
        /// and a dependency correction factor.
        /// </summary>
        private readonly IQValueCalculator _qValueCalculator;
        /// <summary>
        /// Chooses how a group's score is derived in HitAggregate.Create (best hit, sum or
        /// average); any other value throws when grouping starts.
        /// </summary>
        private readonly HitAggregateType _hitAggregateType;

        public FdrCalculator(
            IQValueCalculator qValueCalculator,
            HitAggregateType hitAggregateType)
        {
            _qValueCalculator = qValueCalculator;
            _hitAggregateType = hitAggregateType;
        }

        /// <summary>
        /// The global stage needs the local q-values of every result set, so it runs only after the
        /// per-search loop. Merging runs before filtering, and the filter reads the global
        /// confidences the earlier stages attached. Progress is reported at 0, 0.5, 0.55 and 1.0
        /// when a reporter is given.
        /// </summary>
        public IEnumerable<IFdrResult> CalculateFdr(IResultSetGeneratorOutput output, bool applyDependencyCorrection, double fdrCutoff, System.Threading.CancellationToken cancellationToken, IProgress<double> progress)
        {
            if (progress != null)
            {
                progress.Report(0);
            }

            var results = new List<FdrResult>();
            // Sorting by name fixes the order of both the returned results and the log lines.
            foreach (var resultSet in output.ResultSets.OrderBy(x => x.Name))
            {
                Console.WriteLine("Local FDR for search: {0}.", resultSet.Name);
                var result = CalculateFalseDiscoveryRate(resultSet, applyDependencyCorrection);
                results.Add(result);
            }

            if (progress != null)
            {
                progress.Report(0.5);
            }

            // Adds a global q-value confidence per level to each wrapper, next to its local ones.
            CalculateAndPopulateGlobalFdr(results);

            if (progress != null)
            {
                progress.Report(0.55);
            }

            // Collapses repeated confidences at the same level before filtering reads them.
            MergeQualitativeConfidences(results);

            // Replaces each result's Wrappers with only the hits that pass the cutoff.
            FilterBasedOnFdrCutoff(results, fdrCutoff);

            if (progress != null)
            {
                progress.Report(1.0);
            }

            return results;
        }

        /// <summary>
        /// Builds one search's local FDR. Decoy and forward hits are grouped the same way, so each
        /// level's forward groups are scored against decoy groups of the same kind.
        /// </summary>
        private FdrResult CalculateFalseDiscoveryRate(IResultSet resultSet, bool applyDependencyCorrection)
        {
            var result = new FdrResult(resultSet);
            var forwardResults = new List<IMinimalHitWrapper>(resultSet.ForwardHits.Select(x => new MinimalHitWrapper(x)));
            var decoyResults = new List<IMinimalHitWrapper>(resultSet.DecoyHits.Select(x => new MinimalHitWrapper(x)));
            // Keeps the raw, ungrouped decoy wrappers on the result, separate from the per-level
            // decoy scores.
            result.DecoyWrappers = decoyResults;

            Dictionary<AggregationLevel, IList<double>> qValueCalculatorLevels = null;
            // With no decoys, the map stays null, and every forward group later gets -1
            // placeholders instead of real p- and q-values.
            if (decoyResults.Count > 0)
            {
                qValueCalculatorLevels = GroupByAggregationLevels(
                    decoyResults,
                    (level, x) => GenerateDecoyCalculator(x, level, result));
            }

            // Forward groups are copied into lists because CalculateQValuesForForwards takes a
            // List per level.
            var localForwardHits = GroupByAggregationLevels(forwardResults, (level, x) => new List<IMinimalHitWrapper>(x));

            // Keyed by hit hash. The first wrapper seen for a hash becomes the single object that
            // gathers that hit's confidences from every level.
            var wrapperOfRecord = new Dictionary<IHitHash, IMinimalHitWrapper>();

            // Proteoform comes first, so for a hash that appears at several levels, the wrapper of
            // record is the one generated at the earliest level here.
            var hierarchy = new[] {AggregationLevel.Proteoform, AggregationLevel.Accession, AggregationLevel.Isoform, AggregationLevel.IndividualHit};
            foreach (var aggregationLevel in hierarchy)
            {
                var levelForwardResults = localForwardHits[aggregationLevel];
                CalculateQValuesForForwards(
                    applyDependencyCorrection,
                    qValueCalculatorLevels,
                    wrapperOfRecord,
                    aggregationLevel,
                    levelForwardResults);
            }

            // Only wrappers of record are kept, so a hit that was a group representative at
            // several levels appears once with one confidence per level.
            result.Wrappers.AddRange(wrapperOfRecord.Values);

            return result;
        }

        /// <summary>
        /// Scores one level's forward groups. Each result's p- and q-value is attached to the
        /// wrapper of record for that hit hash, adding that wrapper on first sight.
        /// </summary>
        private void CalculateQValuesForForwards(
            bool applyDependencyCorrection,
            Dictionary<AggregationLevel, IList<double>> qValueCalculatorLevels,
            Dictionary<IHitHash, IMinimalHitWrapper> wrapperOfRecord,
            AggregationLevel aggregationLevel,
            List<IMinimalHitWrapper> forwardResults)
        {
            if (qValueCalculatorLevels != null)
            {
                var qValueCalculator = qValueCalculatorLevels[aggregationLevel];
                // Uses the group's aggregated ScoreForDecoy, the same kind of value used for the
                // decoy list of this level.
                var forwardPairs = forwardResults.Select(h => new HitScorePair<IMinimalHitWrapper>(h, h.ScoreForDecoy));
                var qValueResult = _qValueCalculator.CalculateQValues(forwardPairs, qValueCalculator, applyDependencyCorrection);

                var dependencyCorrection = qValueResult.DependencyCorrection;
                Console.WriteLine($"Local FDR for {aggregationLevel}, dependency factor: {dependencyCorrection}.");

                foreach (var qValueCalculatorResults in qValueResult.Results)
                {
                    var wrapper = qValueCalculatorResults.Hit;
                    var qvalue = qValueCalculatorResults.QValue;
                    var pvalue = qValueCalculatorResults.PValue;

                    // A hash seen at an earlier level keeps its earlier wrapper. This level's
                    // confidence is added to it, not to the new group wrapper.
                    if (!wrapperOfRecord.ContainsKey(wrapper.HitHash))
                    {
                        wrapperOfRecord.Add(wrapper.HitHash, wrapper);
                    }

                    wrapperOfRecord[wrapper.HitHash].CreateAndAddLocalQualitativeConfidence(
                        pvalue,
                        qvalue,
                        aggregationLevel);
                }
            }
            else
            {
                // No decoys: still registers every forward group and marks each level with -1 for
                // both values, so later stages see an entry per level.
                foreach (var forwardResult in forwardResults)
                {
                    if (!wrapperOfRecord.ContainsKey(forwardResult.HitHash))
                    {
                        wrapperOfRecord.Add(forwardResult.HitHash, forwardResult);
                    }

                    wrapperOfRecord[forwardResult.HitHash].CreateAndAddLocalQualitativeConfidence(
                        -1,
                        -1,
                        aggregationLevel);
                }
            }
        }

        /// <summary>
        /// Groups hits at four levels and maps each level's representative wrappers through
        /// createOutput. When onlyCharacterized is true, hits whose hash is not characterized are
        /// skipped at every level.
        /// </summary>
        private Dictionary<AggregationLevel, TOutput> GroupByAggregationLevels<TOutput>(List<IMinimalHitWrapper> dictionary, Func<AggregationLevel, IEnumerable<IMinimalHitWrapper>, TOutput> createOutput, bool onlyCharacterized = false)
        {
            var output = new Dictionary<AggregationLevel, TOutput>();

            var count = 0;
            var hits = dictionary;
            var aggregates = new Dictionary<string, HitAggregate>();
            var proteoforms = new Dictionary<int, HitAggregate>();
            var isoforms = new Dictionary<int, HitAggregate>();
            var accessions = new Dictionary<int, HitAggregate>();
            foreach (var wrapper in hits)
            {
                if (onlyCharacterized && !wrapper.HitHash.IsCharacterized)
                {
                    continue;
                }

                var aggregate = HitAggregate.Create(_hitAggregateType);
                aggregate.AddHit(wrapper);
                // A running counter as key gives every hit its own single-hit group at the
                // IndividualHit level.
                aggregates.Add((count++).ToString(), aggregate);

                // Groups by the int ids that MinimalHitWrapper reads from its HitHash.
                CheckDictionary(proteoforms, wrapper.ProteoformHash, wrapper);
                CheckDictionary(isoforms, wrapper.IsoformAccession, wrapper);
                CheckDictionary(accessions, wrapper.EntryAccession, wrapper);
            }

            // Each group yields one new wrapper. Its hash is that of the group's best hit, and its
            // ScoreForDecoy comes from the aggregate function.
            output[AggregationLevel.IndividualHit] = createOutput(AggregationLevel.IndividualHit, aggregates.Values.Select(x => x.GenerateMinimalHitWrapper()));
            output[AggregationLevel.Proteoform] = createOutput(AggregationLevel.Proteoform, proteoforms.Values.Select(x => x.GenerateMinimalHitWrapper()));
            output[AggregationLevel.Isoform] = createOutput(AggregationLevel.Isoform, isoforms.Values.Select(x => x.GenerateMinimalHitWrapper()));
            output[AggregationLevel.Accession] = createOutput(AggregationLevel.Accession, accessions.Values.Select(x => x.GenerateMinimalHitWrapper()));

            return output;
        }

        /// <summary>
        /// Adds the wrapper to the group for key, creating an empty group on first use.
        /// </summary>
        private void CheckDictionary(Dictionary<int, HitAggregate> dictionary, int key, IMinimalHitWrapper wrapper)
        {
            if (!dictionary.ContainsKey(key))
            {
                dictionary.Add(key, HitAggregate.Create(_hitAggregateType));
            }
            dictionary[key].AddHit(wrapper);
        }

        /// <summary>
        /// Collects one level's decoy group scores for the q-value calculator and also records each
        /// score, tagged with its level, on the result.
        /// </summary>
        private IList<double> GenerateDecoyCalculator(IEnumerable<IMinimalHitWrapper> values, AggregationLevel level, FdrResult result)
        {
            IList<double> list = new List<double>();
            
            foreach (var wrapper in values)
            {
                var score = wrapper.ScoreForDecoy;
                // Example: a decoy group score of 0 or -3.2 is replaced by double.Epsilon, the
                // smallest positive double, before it is stored in either place.
                if (score <= 0)
                {
                    //Math.Net requires values to be nonzero and strictly positive.
                    score = double.Epsilon;
                }
                result.DecoyScores.Add(new DecoyScore(level, score));
                list.Add(score);
            }
            return list;
        }

        /// <summary>
        /// Gathers every wrapper's local confidences, keyed by aggregation level and search name,
        /// then combines each level across searches.
        /// </summary>
        private void CalculateAndPopulateGlobalFdr(IEnumerable<FdrResult> fdrResults)
        {
            var localForwardHits = new MultiKeyDictionary<AggregationLevel, string, IList<WrapperConfidencePair>>();
            foreach (var fdrResult in fdrResults)
            {
                var searchName = fdrResult.ResultSet.Name;
                foreach (var allHit in fdrResult.Wrappers)
                {
                    foreach (var localConfidence in allHit.QualitativeConfidences)
                    {
                        var level = localConfidence.AggregationLevel;
                        // Result sets that share a name are pooled under one key.
                        if (!localForwardHits.ContainsKey(level, searchName))
                        {
                            localForwardHits.Add(level, searchName, new List<WrapperConfidencePair>());
                        }
                        localForwardHits[level, searchName].Add(new WrapperConfidencePair(allHit, localConfidence));
                    }
                }
            }

            // A missing local q-value counts as 0. The -1 placeholders from searches without
            // decoys pass through unchanged.
            CombineUsingKolker(localForwardHits, c => !c.Qvalue.HasValue ? 0 : c.Qvalue.Value);
        }

        /// <summary>
        /// For each level, builds one list per search of (wrapper, local q-value) pairs, merges
        /// them with QValueUtility, and attaches each merged score as a global q-value confidence
        /// at that level.
        /// </summary>
        private void CombineUsingKolker(MultiKeyDictionary<AggregationLevel, string, IList<WrapperConfidencePair>> localForwardHits, Func<IQualitativeConfidence, double> getQValue)
        {
            foreach (var level in localForwardHits.Keys)
            {
                var list = new List<IList<IHitScorePair<WrapperConfidencePair>>>();
                var dictionary = localForwardHits[level];
                foreach (var file in dictionary.Keys)
                {
                    var fileList = dictionary[file];
                    // Each search's list is sorted by ascending q-value, and the score carried is
                    // that same q-value.
                    list.Add(new List<IHitScorePair<WrapperConfidencePair>>(fileList.OrderBy(x => getQValue.Invoke(x.Confidence)).Select(x => new HitScorePair<WrapperConfidencePair>(x, getQValue.Invoke(x.Confidence)))));
                }

                // Proteoform, isoform and entry-accession pairs from different searches compare
                // equal by the matching id. IndividualHit passes a null comparer.
                FuncEqualityComparer<WrapperConfidencePair> comparer = null;
                if (level == AggregationLevel.Accession)
                {
                    comparer = new FuncEqualityComparer<WrapperConfidencePair>(x => x.Wrapper.EntryAccession.GetHashCode(), (x, y) => x?.Wrapper.EntryAccession == y?.Wrapper.EntryAccession);
                }
                else if (level == AggregationLevel.Isoform)
                {
                    comparer = new FuncEqualityComparer<WrapperConfidencePair>(x => x.Wrapper.IsoformAccession.GetHashCode(), (x, y) => x?.Wrapper.IsoformAccession == y?.Wrapper.IsoformAccession);
                }
                else if (level == AggregationLevel.Proteoform)
                {
                    comparer = new FuncEqualityComparer<WrapperConfidencePair>(x => x.Wrapper.ProteoformHash.GetHashCode(), (x, y) => x?.Wrapper.ProteoformHash == y?.Wrapper.ProteoformHash);
                }

                var kResult = QValueUtility.MergeAndCorrectQValues(list, comparer).ToList();
                foreach (var result in kResult)
                {
                    // The merged score becomes the wrapper's global q-value. Wrappers that appear
                    // in no merged result get no global confidence at this level.
                    result.Hit.Wrapper.CreateAndAddGlobalQualitativeConfidence(result.Score, level);
                }
            }
        }

        /// <summary>
        /// Reduces each wrapper to at most one local and one global confidence per aggregation
        /// level. The first one seen is kept, and later ones overwrite its fields with any non-null
        /// values they carry.
        /// </summary>
        private void MergeQualitativeConfidences(List<FdrResult> results)
        {
            foreach (var result in results)
            {
                Console.WriteLine("Merging qualitative confidences " + result.ResultSet.Name + ".");
                foreach (var allHit in result.Wrappers)
                {
                    var local = new Dictionary<AggregationLevel, IQualitativeConfidence>();
                    var global = new Dictionary<AggregationLevel, IQualitativeConfidence>();
                    foreach (var qualitativeConfidence in allHit.QualitativeConfidences)
                    {
                        if (ReportDatabaseCreatorUtility.IsGlobal(qualitativeConfidence))
                        {
                            if (!global.ContainsKey(qualitativeConfidence.AggregationLevel))
                            {
                                global.Add(qualitativeConfidence.AggregationLevel, qualitativeConfidence);
                            }
                            else
                            {
                                // Only GlobalQvalue is copied, so the kept object ends with the
                                // last non-null global q-value at that level.
                                var confidence = global[qualitativeConfidence.AggregationLevel];
                                if (qualitativeConfidence.GlobalQvalue.HasValue)
                                {
                                    confidence.GlobalQvalue = qualitativeConfidence.GlobalQvalue;
                                }
                            }
                        }
                        else
                        {
                            if (!local.ContainsKey(qualitativeConfidence.AggregationLevel))
                            {
                                local.Add(qualitativeConfidence.AggregationLevel, qualitativeConfidence);
                            }
                            else
                            {
                                // P- and q-values are copied independently. A later entry with
                                // only a q-value leaves the earlier p-value in place.
                                var confidence = local[qualitativeConfidence.AggregationLevel];
                                if (qualitativeConfidence.Pvalue.HasValue)
                                {
                                    confidence.Pvalue = qualitativeConfidence.Pvalue;
                                }
                                if (qualitativeConfidence.Qvalue.HasValue)
                                {
                                    confidence.Qvalue = qualitativeConfidence.Qvalue;
                                }
                            }
                        }
                    }
                    // The collection is rebuilt from the kept objects, which may have been changed
                    // by the merges above.
                    allHit.QualitativeConfidences.Clear();
                    allHit.QualitativeConfidences.AddRange(local.Values.Union(global.Values));
                }
            }
        }

        /// <summary>
        /// Keeps a wrapper when any global confidence at the Proteoform or IndividualHit level has
        /// a q-value at or below the cutoff. Isoform and accession values never decide.
        /// </summary>
        private void FilterBasedOnFdrCutoff(List<FdrResult> results, double fdrCutoff)
        {
            foreach (var result in results)
            {
                Console.Write($"Filtering {result.ResultSet.Name}: {result.Wrappers.Count} -> ");

                var filteredResults = new List<IMinimalHitWrapper>();
                foreach (var wrapper in result.Wrappers)
                {
                    if (wrapper.QualitativeConfidences.Any(x =>
                    {
                        if (x.AggregationLevel == AggregationLevel.Proteoform || x.AggregationLevel == AggregationLevel.IndividualHit)
                        {
                            if (ReportDatabaseCreatorUtility.IsGlobal(x))
                            {
                                // A null GlobalQvalue makes the comparison false. Example: with
                                // cutoff 0.01, a global proteoform value of 0.008 keeps the hit,
                                // and 0.02 alone does not.
                                return x.GlobalQvalue <= fdrCutoff;
                            }
                        }
                        return false;
                    }))
                    {
                        filteredResults.Add(wrapper);
                    }
                }

                Console.WriteLine($"{filteredResults.Count}.");
                // Assigns a new list rather than editing the old one.
                result.Wrappers = filteredResults;
            }
        }

        /// <summary>
        /// Collects the wrappers of one group. Its score rule is fixed at creation and applied only
        /// when the representative wrapper is generated.
        /// </summary>
        private class HitAggregate
        {
            private readonly List<IMinimalHitWrapper> _wrappers;
            private readonly Func<List<IMinimalHitWrapper>, IMinimalHitWrapper, double> _getScoreForDecoy;

            private HitAggregate(Func<List<IMinimalHitWrapper>, IMinimalHitWrapper, double> getScoreForDecoy)
            {
                _wrappers = new List<IMinimalHitWrapper>();
                _getScoreForDecoy = getScoreForDecoy;
            }

            /// <summary>
            /// Max takes the best hit's score. Sum and Average use every hit in the group. All
            /// three read the score from HitHash, not from the wrapper's own ScoreForDecoy.
            /// </summary>
            public static HitAggregate Create(HitAggregateType hitAggregateType)
            {
                switch (hitAggregateType)
                {
                    case HitAggregateType.Max:
                        return new HitAggregate(
                            (wrappers, bestHit) => bestHit.HitHash.ScoreForDecoy);
                    case HitAggregateType.Sum:
                        return new HitAggregate(
                            (wrappers, bestHit) => wrappers.Sum(x => x.HitHash.ScoreForDecoy));
                    case HitAggregateType.Average:
                        return new HitAggregate(
                            (wrappers, bestHit) => wrappers.Average(x => x.HitHash.ScoreForDecoy));
                    default:
                        throw new TopDownException("Unknown hit aggregate type.");
                }
            }

            public void AddHit(IMinimalHitWrapper wrapper)
            {
                _wrappers.Add(wrapper);
            }

            /// <summary>
            /// Throws on an empty group. Otherwise the first wrapper with the strictly highest hash
            /// score wins, so on ties the earliest added hit is kept.
            /// </summary>
            public IMinimalHitWrapper GenerateMinimalHitWrapper()
            {
                if (_wrappers.Count == 0)
                {
                    throw new TopDownException("Must have one hit.");
                }

                var bestHit = _wrappers.First();
                foreach (var wrapper in _wrappers)
                {
                    if (wrapper.IsBetterThan(bestHit))
                    {
                        bestHit = wrapper;
                    }
                }

                var hitHash = bestHit.HitHash;

                // Returns a new wrapper with no confidences, so confidences on the grouped inputs
                // are not carried over.
                return new MinimalHitWrapper(hitHash)
                {
                    ScoreForDecoy = _getScoreForDecoy(_wrappers, bestHit)
                };
            }
        }

        /// <summary>
        /// One decoy group score together with the level it was computed at.
        /// </summary>
        private class DecoyScore : IDecoyScore
        {
            public DecoyScore(AggregationLevel aggregationLevel, double score)
            {
                AggregationLevel = aggregationLevel;
                Score = score;
            }

            public AggregationLevel AggregationLevel { get; private set; }
            public double Score { get; private set; }
        }

        /// <summary>
        /// Links a confidence to the wrapper that owns it, so global values can be written back to
        /// that wrapper.
        /// </summary>
        private class WrapperConfidencePair
        {
            public WrapperConfidencePair(IMinimalHitWrapper wrapper, IQualitativeConfidence confidence)
            {
                Wrapper = wrapper;
                Confidence = confidence;
            }

            public IMinimalHitWrapper Wrapper { get; }

            public IQualitativeConfidence Confidence { get; }
        }

        /// <summary>
        /// Per-search output. Wrappers starts empty and is filled with the wrappers of record, then
        /// replaced by the filtered list. DecoyScores gains one entry per decoy group per level.
        /// </summary>
        private class FdrResult : IFdrResult
        {
            public FdrResult(IResultSet resultSet)
            {
                ResultSet = resultSet;
                Wrappers = new List<IMinimalHitWrapper>();
                DecoyWrappers = new List<IMinimalHitWrapper>();
                DecoyScores = new List<IDecoyScore>();
            }

            public IResultSet ResultSet { get; }

            public ICollection<IMinimalHitWrapper> Wrappers { get; set; }

            public ICollection<IMinimalHitWrapper> DecoyWrappers { get; set; }
            
            public ICollection<IDecoyScore> DecoyScores { get; private set; }
        }

        /// <summary>
        /// Wrapper around a hit hash. The three id properties read straight from the hash, while
        /// ScoreForDecoy is stored separately and set by grouping.
        /// </summary>
        private class MinimalHitWrapper : IMinimalHitWrapper
        {
            public MinimalHitWrapper(IHitHash hitHash)
            {
                HitHash = hitHash;
                QualitativeConfidences = new List<IQualitativeConfidence>();
            }

            public IHitHash HitHash { get; private set; }
            public ICollection<IQualitativeConfidence> QualitativeConfidences { get; set; }
            public int ProteoformHash { get { return HitHash.BiologicalProteoformId; } }
            public int IsoformAccession { get { return HitHash.IsoformId; } }
            public int EntryAccession { get { return HitHash.EntryId; } }
            public double ScoreForDecoy { get; set; }
            public IMinimalHit MinimalHit { get; set; }
            public InstrumentData.DataFile DataFile { get; set; }
            public Proteomics.ChemicalProteoform ChemicalProteoform { get; set; }
            public ICollection<InstrumentData.Spectrum> Spectra { get; set; }

            /// <summary>
            /// A null current best always loses. Otherwise the comparison uses the hashes' own
            /// scores, not the wrapper's ScoreForDecoy.
            /// </summary>
            public bool IsBetterThan(IMinimalHitWrapper currentBest)
            {
                return currentBest == null || HitHash.ScoreForDecoy > currentBest.HitHash.ScoreForDecoy;
            }

            /// <summary>
            /// A local confidence carries p- and q-values with GlobalQvalue left null. The global
            /// variant sets only GlobalQvalue.
            /// </summary>
            public IQualitativeConfidence CreateAndAddLocalQualitativeConfidence(double pValue, double qValue, AggregationLevel aggregationLevel)
            {
                var qualitativeConfidence = new QualitativeConfidence
                {
                    AggregationLevel = aggregationLevel,
                    Pvalue = pValue,
                    Qvalue = qValue
                };
                QualitativeConfidences.Add(qualitativeConfidence);
                return qualitativeConfidence;
            }

            public IQualitativeConfidence CreateAndAddGlobalQualitativeConfidence(double globalQValue, AggregationLevel aggregationLevel)
            {
                var qualitativeConfidence = new QualitativeConfidence
                {
                    AggregationLevel = aggregationLevel,
                    GlobalQvalue = globalQValue
                };
                QualitativeConfidences.Add(qualitativeConfidence);
                return qualitativeConfidence;
            }
        }

        /// <summary>
        /// Plain holder of one confidence. Whether it counts as local or global is decided by
        /// ReportDatabaseCreatorUtility.IsGlobal, not by a flag here.
        /// </summary>
        internal class QualitativeConfidence : IQualitativeConfidence
        {
            public AggregationLevel AggregationLevel { get; set; }
            public int ExternalId { get; set; }
            public double? Pvalue { get; set; }
            public double? Qvalue { get; set; }
            public double? GlobalQvalue { get; set; }
        }
    }
}
