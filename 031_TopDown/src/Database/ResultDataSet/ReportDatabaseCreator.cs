/*
 * Builds a result database for top-down searches. It registers the instrument data files,
 * estimates local q-values from decoy scores for each search and aggregation level, and merges
 * them into global q-values. It then drops hits above the cutoff and bulk-inserts the rest with
 * their spectra. CreateTopDownReport fixes the order of these steps. The MinimalHitWrapper objects
 * made in CalculateFalseDiscoveryRate carry the local and then global confidences through
 * filtering into Load, where a spectrum cache shared across all searches keeps each scan set from
 * being inserted more than once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GenerateReportHT;
using MathNet.Numerics.Distributions;
using TopDown.Collections;
using TopDown.Deconvolution;
using TopDown.InstrumentData;
using TopDown.Interfaces;
using TopDown.IO;
using TopDown.ResultReport;
using TopDown.Results;
using TopDown.Statistics;
using TopDown.Tools;
using TopDown.Proteomics;
using TopDown.Reporting;
using TopDown.Reporting.Statistics;

namespace TopDown.Database.ResultDataSet
{
    public class ReportDatabaseCreator : INotifyProgressUpdated
    {
        /// <summary>
        /// Used only by CreateMzSpectrumData, which averages the profile scans (or, as a fallback,
        /// the centroid scans) behind a spectrum.
        /// </summary>
        private readonly IAverager _averager;
        /// <summary>
        /// Turns the averaged profile from _averager into centroid data in CreateMzSpectrumData.
        /// </summary>
        private readonly ICentroider _centroider;

        public ReportDatabaseCreator(IAverager averager, ICentroider centroider)
        {
            _averager = averager;
            _centroider = centroider;
        }

        /// <summary>
        /// The steps run in a fixed order: data files, then local FDR for each result set, then
        /// global FDR, then the cutoff filter, then the database load. Global FDR reads the local
        /// confidences, the filter reads the global ones, and Load needs the data-file map built
        /// first. Progress is reported at 30, 50, 55, 60 and 100 out of 100.
        /// </summary>
        public void CreateTopDownReport(IResultRepositoryFactory factory, IResultSetGeneratorOutput output, Func<string, IInstrumentDataFileReader> createFileReader, ParallelOptions po, double fdrCutoff, ICoreInformationProvider informationProvider)
        {
            System.Console.WriteLine("Populate data file information.");
            this.ProgressUpdated?.Invoke(this, new ProgressUpdatedEventArgs("Populate data file information.", 30, 100));
            // Keyed by data file name; Load later matches each hit's DataFileName against these
            // keys.
            var dataFileHash = this.GetAndLoadDataFileHash(factory, output.DataFilePaths, createFileReader, po);

            var results = new List<FdrResult>();
            IScoreType[] scoreTypes = null;
            foreach (var resultSet in output.ResultSets)
            {
                // Score types come from the first result set only and are inserted once. With no
                // result sets, scoreTypes stays null and the results list is empty.
                if (scoreTypes == null) scoreTypes = this.GetAndLoadScoreTypes(factory, resultSet.ScoreTypes);
                System.Console.WriteLine("Local FDR for search: {0}.", resultSet.Name);
                this.ProgressUpdated?.Invoke(this, new ProgressUpdatedEventArgs(string.Format("Local FDR for search: {0}.", resultSet.Name)));
                var result = this.CalculateFalseDiscoveryRate(resultSet, fdrCutoff);
                results.Add(result);
            }

            this.ProgressUpdated?.Invoke(this, new ProgressUpdatedEventArgs("Perform Global FDR.", 50, 100));

            this.CalculateAndPopulateGlobalFdr(results);
            this.ProgressUpdated?.Invoke(this, new ProgressUpdatedEventArgs("Filter Results based on cutoff.", 55, 100));
            this.FilterBasedOnFdrCutoff(results, fdrCutoff);

            this.ProgressUpdated?.Invoke(this, new ProgressUpdatedEventArgs("Load hits into database.", 60, 100));
            // A fresh cache for this report; it maps a spectrum key to the inserted spectrum's Id
            // for all searches.
            var spectraCache = new Dictionary<string, int>();
            this.Load(factory, results, dataFileHash, scoreTypes, fdrCutoff, informationProvider, spectraCache);

            this.ProgressUpdated?.Invoke(this, new ProgressUpdatedEventArgs(100, 100));
        }

        /// <summary>
        /// Uses one write repository for every result set and commits once after all of them.
        /// Nothing is committed if any hit's data file is missing, since FindDataFile throws before
        /// Commit.
        /// </summary>
        private void Load(IResultRepositoryFactory factory, IEnumerable<FdrResult> fdrResults, Dictionary<string, IDataFileResult> dataFiles, IScoreType[] scoreTypes, double fdrCutoff, ICoreInformationProvider informationProvider, Dictionary<string, int> spectraCache = null)
        {
            if (spectraCache == null) spectraCache = new Dictionary<string, int>();
            using (var repo = factory.GetResultRepository(true))
            {
                foreach (var result in fdrResults)
                {
                    System.Console.WriteLine(string.Format("Load search: {0}.", result.ResultSet.Name));
                    foreach (var wrapper in result.Wrappers)
                    {
                        // Throws if the hit names a data file that is not in the map.
                        var dataFileResult = this.FindDataFile(wrapper.MinimalHit, dataFiles);
                        wrapper.DataFile = dataFileResult.DataFile;
                        // Returns up to two spectra (precursor and fragment). Spectra already in
                        // the cache come back as dummies that carry only the stored Id.
                        wrapper.Spectra = this.FindAndLoadSpectra(repo, wrapper.MinimalHit, spectraCache, dataFileResult.DataFile, dataFileResult.FileReader);
                        ((MinimalHitWrapper)wrapper).PopulateChemicalProteoform(informationProvider);
                        repo.BulkInsertChemicalProteoform(wrapper.ChemicalProteoform);
                        // Runs after the chemical proteoform is populated and inserted, and before
                        // BulkInsertResultSet, so the confidences already hold their external ids
                        // when the result set is written.
                        this.SetExternalIds(wrapper, wrapper.ChemicalProteoform);
                    }

                    repo.BulkInsertResultSet(result.ResultSet, result.Wrappers, scoreTypes, result.DecoyScores);
                }
                repo.Commit();
            }
        }

        /// <summary>
        /// Points each local confidence at the database row for its level; the hit level
        /// (ChemicalProteoform) points at the hit's biological proteoform, as the Proteoform level.
        /// </summary>
        private void SetExternalIds(IMinimalHitWrapper wrapper, ChemicalProteoform chemicalProteoform)
        {
            // Only the first biological proteoform is used for every level.
            var proteoform = chemicalProteoform.GetBiologicalProteoforms().FirstOrDefault();

            foreach (var qualitativeConfidence in wrapper.QualitativeConfidences)
            {
                // Proteoform and ChemicalProteoform confidences both take the proteoform's Id.
                // Isoform and ProteinEntry confidences climb one or two links up from it.
                if (qualitativeConfidence.AggregationLevel == AggregationLevel.Proteoform || qualitativeConfidence.AggregationLevel == AggregationLevel.ChemicalProteoform)
                    qualitativeConfidence.ExternalId = proteoform.Id;
                else if (qualitativeConfidence.AggregationLevel == AggregationLevel.Isoform)
                    qualitativeConfidence.ExternalId = proteoform.Isoform.Id;
                else if (qualitativeConfidence.AggregationLevel == AggregationLevel.ProteinEntry)
                    qualitativeConfidence.ExternalId = ((ProteinEntry)proteoform.Isoform.ProteinEntry).Id;
            }
        }

        /// <summary>
        /// Pairs a stored data file with the reader opened on its path, so spectra can later be
        /// read from the same file.
        /// </summary>
        private class DataFileResult : IDataFileResult
        {
            public DataFile DataFile { get; set; }
            public IInstrumentDataFileReader FileReader { get; set; }
        }

        /// <summary>
        /// Builds the name-to-file map. If the repository already holds data files, they are reused
        /// and filePaths is ignored. Otherwise each path is read in parallel, and the new files are
        /// inserted and committed. A duplicate name makes Dictionary.Add throw.
        /// </summary>
        private Dictionary<string, IDataFileResult> GetAndLoadDataFileHash(IResultRepositoryFactory factory, IEnumerable<string> filePaths, Func<string, IInstrumentDataFileReader> createFileReader, ParallelOptions po)
        {
            var dataFiles = new ConcurrentBag<DataFileResult>();
            var dataFileHash = new Dictionary<string, IDataFileResult>();
            using (var repo = factory.GetResultRepository(false))
            {
                // A non-empty store means the files were registered before; a reader is still
                // created for each stored path.
                var loadedDataFiles = repo.GetDataFiles().ToList();
                if (loadedDataFiles.Count > 0)
                {
                    foreach (var df in loadedDataFiles)
                    {
                        var dataFileResult = new DataFileResult
                        {
                            DataFile = df,
                            FileReader = createFileReader(df.FilePath)
                        };
                        dataFileHash.Add(dataFileResult.DataFile.Name, dataFileResult);
                    }

                    return dataFileHash;
                }
            }

            // Reader creation and file scanning run in parallel. Results go into the ConcurrentBag
            // because several threads add to it at once, while the plain Dictionary is filled
            // later on one thread.
            Parallel.ForEach(filePaths, po, filePath =>
            {
                var finfo = new FileInfo(filePath);
                var fileReader = createFileReader(filePath);
                var dataFileResult = new DataFileResult
                {
                    DataFile = DataFile.CreateFromFileReader(finfo.Name, filePath, "Proteinaceous", fileReader),
                    FileReader = fileReader
                };
                dataFiles.Add(dataFileResult);
            });

            using (var repo = factory.GetResultRepository(true))
            {
                // Sorting by name gives a fixed insert order, whatever order the parallel loop
                // finished in.
                foreach (var dataFile in dataFiles.OrderBy(x => x.DataFile.Name))
                {
                    repo.BulkInsertDataFile(dataFile.DataFile);
                    dataFileHash.Add(dataFile.DataFile.Name, dataFile);
                }
                repo.Commit();
            }

            return dataFileHash;
        }

        public event EventHandler<ProgressUpdatedEventArgs> ProgressUpdated;

        /// <summary>
        /// Splits the hits into decoy and forward groups. It reduces each group to one best hit per
        /// aggregation level and fits the decoy scores as the null model for the forward scores.
        /// The result is one wrapper per forward hit, holding a local confidence for each level
        /// where it was the representative.
        /// </summary>
        private FdrResult CalculateFalseDiscoveryRate(IResultSet resultSet, double fdrCutoff)
        {
            var result = new FdrResult(resultSet);
            // Returns the same key for every hit, so each of the two dictionaries ends up with at
            // most one group, and decoy lists and forward lists share the key used in
            // decoyCalculator[level, searchNode].
            Func<IMinimalHit, string> generateProcessingRunHashCode = p => string.Empty;
            Dictionary<string, List<IMinimalHitWrapper>> decoyFragmentCoverages = new Dictionary<string, List<IMinimalHitWrapper>>();
            Dictionary<string, List<IMinimalHitWrapper>> forwardFragmentCoverages = new Dictionary<string, List<IMinimalHitWrapper>>();
            // With this argument order, decoy hits land in forwardFragmentCoverages and non-decoy
            // hits land in decoyFragmentCoverages. The code below relies on exactly this.
            this.FillHitDictionaries(resultSet.Hits, generateProcessingRunHashCode, forwardFragmentCoverages, decoyFragmentCoverages);

            // Stays null when there are no decoy hits; every forward hit then gets -1 placeholders
            // instead of fitted values.
            var decoyCalculator = default(MultiKeyDictionary<AggregationLevel, string, IList<double>>);
            if (forwardFragmentCoverages.Count > 0)
            {
                // For each level, the decoy representatives become a list of positive scores,
                // which are also recorded in result.DecoyScores.
                decoyCalculator = this.GroupByAggregationLevels(forwardFragmentCoverages, (level, searchNode, x) => GenerateDecoyCalculator(x, level, result));
            }

            // The non-decoy representatives for each level, copied into lists so that the lazy
            // HitAggregate selection runs only once.
            var forwardFragmentCoveragesWrappers =
                this.GroupByAggregationLevels(decoyFragmentCoverages,
                    (level, searchNode, x) => new List<IMinimalHitWrapper>(x));

            var hitToWrappers = new Dictionary<IMinimalHit, IMinimalHitWrapper>();
            // This order decides which wrapper object holds a hit's confidences. The first
            // representative seen for a MinimalHit is kept, and later levels add to it.
            // ChemicalProteoform groups each hit on its own, so every forward hit ends up in
            // hitToWrappers.
            foreach (var level in new[] { AggregationLevel.Proteoform, AggregationLevel.ProteinEntry, AggregationLevel.Isoform, AggregationLevel.ChemicalProteoform })
            {
                var searchNodes = forwardFragmentCoveragesWrappers[level];
                foreach (var searchNode in searchNodes.Keys)
                {
                    var wrappers = searchNodes[searchNode];
                    if (decoyCalculator != null)
                    {
                        var calculator = decoyCalculator[level, searchNode];
                        var scorePairs = wrappers.Select(h => new HitScorePair<IMinimalHitWrapper>(h, h.ScoreForDecoy));
                        // Scores each forward representative against the decoy score list and
                        // returns, for each hit, a p-value and q-value plus one dependency
                        // correction for the set. The correction is only logged.
                        var qValueCalculatorResultSet = new GammaQValueCalculator(1e-10, 1e-07).CalculateQValues(scorePairs, calculator, true);
                        var dependencyCorrection = qValueCalculatorResultSet.DependencyCorrection;
                        System.Console.WriteLine(string.Format("Local FDR for {0} and {1}, dependency factor: {2}.", level, searchNode, dependencyCorrection));
                        foreach (var qValueCalculatorResult in qValueCalculatorResultSet.Results)
                        {
                            var wrapper = qValueCalculatorResult.Hit;
                            var qValue = qValueCalculatorResult.QValue;
                            var pValue = qValueCalculatorResult.PValue;
                            if (!hitToWrappers.ContainsKey(wrapper.MinimalHit))
                            {
                                hitToWrappers.Add(wrapper.MinimalHit, wrapper);
                            }
                            hitToWrappers[wrapper.MinimalHit].CreateAndAddLocalQualitativeConfidence(pValue, qValue, level);
                        }
                    }
                    else
                    {
                        foreach (var wrapper in wrappers)
                        {
                            if (!hitToWrappers.ContainsKey(wrapper.MinimalHit))
                            {
                                hitToWrappers.Add(wrapper.MinimalHit, wrapper);
                            }
                            hitToWrappers[wrapper.MinimalHit].CreateAndAddLocalQualitativeConfidence(-1, -1, level);
                        }
                    }
                }
            }

            result.Wrappers.AddRange(hitToWrappers.Values);

            return result;
        }

        /// <summary>
        /// Wraps each hit in a new MinimalHitWrapper and appends it to the list for its key. The
        /// hit's IsDecoy flag picks which dictionary receives it.
        /// </summary>
        private void FillHitDictionaries<T>(IEnumerable<IMinimalHit> allHits, Func<IMinimalHit, T> generateProcessingRunHashCode, 
            Dictionary<T, List<IMinimalHitWrapper>> decoyFragmentCoverages, Dictionary<T, List<IMinimalHitWrapper>> forwardFragmentCoverages)
        {
            foreach (var hit in allHits)
            {
                var processingRunHashCode = generateProcessingRunHashCode(hit);
                var dict = hit.IsDecoy ? decoyFragmentCoverages : forwardFragmentCoverages;
                if (!dict.ContainsKey(processingRunHashCode))
                {
                    dict.Add(processingRunHashCode, new List<IMinimalHitWrapper> { new MinimalHitWrapper(hit) });
                }
                else
                {
                    dict[processingRunHashCode].Add(new MinimalHitWrapper(hit));
                }
            }
        }

        /// <summary>
        /// Collects the wrappers that share one grouping key and reduces them to a single
        /// representative.
        /// </summary>
        private class HitAggregate
        {
            private readonly List<IMinimalHitWrapper> _wrappers;

            public HitAggregate()
            {
                this._wrappers = new List<IMinimalHitWrapper>();
            }

            public void AddHit(IMinimalHitWrapper wrapper)
            {
                this._wrappers.Add(wrapper);
            }

            /// <summary>
            /// Keeps the last wrapper for which IsBetterThan returned true against the current
            /// best, starting from null. It returns a new wrapper, so confidences added to it do
            /// not reach the grouped wrappers. An empty aggregate throws.
            /// </summary>
            public IMinimalHitWrapper GenerateMinimalHitWrapper()
            {
                if (this._wrappers.Count == 0) throw new Exception("Must have one hit.");

                IMinimalHitWrapper bestWrapper = null;
                foreach (var wrapper in this._wrappers)
                {
                    if (wrapper.IsBetterThan(bestWrapper)) bestWrapper = wrapper;
                }

                return new MinimalHitWrapper(bestWrapper.MinimalHit)
                {
                    ScoreForDecoy = bestWrapper.MinimalHit.ScoreForDecoy
                };
            }
        }

        /// <summary>
        /// For each search node, it builds four groupings of the wrappers and passes the
        /// representative of each group to createOutput, keyed by level and node.
        /// ChemicalProteoform gives one group per wrapper. Proteoform groups by ProteoformHash,
        /// Isoform by IsoformAccession and ProteinEntry by EntryAccession.
        /// </summary>
        private MultiKeyDictionary<AggregationLevel, TSearchNode, TOutput> GroupByAggregationLevels<TSearchNode, TOutput>(Dictionary<TSearchNode, List<IMinimalHitWrapper>> dictionary, Func<AggregationLevel, TSearchNode, IEnumerable<IMinimalHitWrapper>, TOutput> createOutput)
        {
            var targetWrappers = new MultiKeyDictionary<AggregationLevel, TSearchNode, TOutput>();

            // The counter is not reset for each node, so the ChemicalProteoform keys stay unique
            // across nodes. For example, three wrappers in the first node and two in the second
            // get keys 0 to 4.
            var i = 0;
            foreach (var searchNode in dictionary.Keys)
            {
                var searchNodeWrappers = dictionary[searchNode];
                var proteins = new Dictionary<string, HitAggregate>();
                var proteoform = new Dictionary<string, HitAggregate>();
                var isoforms = new Dictionary<string, HitAggregate>();
                var entries = new Dictionary<string, HitAggregate>();

                foreach (var wrapper in searchNodeWrappers)
                {
                    var aggregate = new HitAggregate();
                    aggregate.AddHit(wrapper);
                    proteins.Add(i.ToString(), aggregate);
                    i++;
                    CheckDictionary(proteoform, wrapper.ProteoformHash.ToString(), wrapper);
                    CheckDictionary(isoforms, wrapper.IsoformAccession.ToString(), wrapper);
                    CheckDictionary(entries, wrapper.EntryAccession.ToString(), wrapper);
                }

                // The Select calls are lazy. Each createOutput callback in this class walks its
                // sequence once, and each walk makes new wrapper objects.
                targetWrappers[AggregationLevel.ChemicalProteoform, searchNode] = createOutput(AggregationLevel.ChemicalProteoform, searchNode, proteins.Values.Select(x => x.GenerateMinimalHitWrapper()));
                targetWrappers[AggregationLevel.Proteoform, searchNode] = createOutput(AggregationLevel.Proteoform, searchNode, proteoform.Values.Select(x => x.GenerateMinimalHitWrapper()));
                targetWrappers[AggregationLevel.Isoform, searchNode] = createOutput(AggregationLevel.Isoform, searchNode, isoforms.Values.Select(x => x.GenerateMinimalHitWrapper()));
                targetWrappers[AggregationLevel.ProteinEntry, searchNode] = createOutput(AggregationLevel.ProteinEntry, searchNode, entries.Values.Select(x => x.GenerateMinimalHitWrapper()));
            }

            return targetWrappers;
        }

        /// <summary>
        /// Adds the wrapper to the aggregate for the key, creating the aggregate on first use.
        /// </summary>
        private void CheckDictionary(Dictionary<string, HitAggregate> dictionary, string key, IMinimalHitWrapper wrapper)
        {
            if (!dictionary.ContainsKey(key))
            {
                dictionary.Add(key, new HitAggregate());
            }

            dictionary[key].AddHit(wrapper);
        }

        /// <summary>
        /// One decoy score tagged with its aggregation level, stored in FdrResult.DecoyScores for
        /// BulkInsertResultSet.
        /// </summary>
        private class DecoyScore : IDecoyScore
        {
            public DecoyScore(AggregationLevel aggregationLevel, double score)
            {
                this.AggregationLevel = aggregationLevel;
                this.Score = score;
            }

            public AggregationLevel AggregationLevel { get; private set; }

            public double Score { get; private set; }
        }

        /// <summary>
        /// Scores at or below zero become double.Epsilon, the smallest positive double, so every
        /// value stays strictly positive. For example, scores 0 and 2.5 become Epsilon and 2.5.
        /// Each value is recorded as a DecoyScore for this level as well.
        /// </summary>
        private IList<double> GenerateDecoyCalculator(IEnumerable<IMinimalHitWrapper> values, AggregationLevel level, FdrResult result)
        {
            var ys = new List<double>();
            foreach (var hit in values)
            {
                var score = hit.ScoreForDecoy;
                if (score <= 0) score = double.Epsilon;
                result.DecoyScores.Add(new DecoyScore(level, score));
                ys.Add(score);
            }
            return ys;
        }

        /// <summary>
        /// Writes decoy score statistics by fraction. It overwrites IsoformDescription with the
        /// digit captured after "_Fr" in the data file name, groups by that value, and, for each
        /// group in key order, prints the count, sum, log sum and fitted gamma shape and scale. It
        /// appends the same fields as a CSV row and returns null.
        /// </summary>
        private QValueCalculator PrintDecoyInformation(IEnumerable<IMinimalHitWrapper> values, AggregationLevel level, string searchNode)
        {
            foreach (var value in values)
            {
                value.MinimalHit.IsoformDescription = Regex.Match(value.MinimalHit.DataFileName, @"_Fr(\d)_")
                    .Groups[1].Value;
            }
            var fractionToHits = values.GroupBy(x => x.MinimalHit.IsoformDescription).ToDictionary(x => x.Key, x => x.ToList());
            using (var writer = new StreamWriter(File.Open(@"C:\users\analyst\Desktop\output.csv", FileMode.Append)))
            {
                Console.WriteLine("Level: {0}, Search: {1}", level, searchNode);
                var keys = fractionToHits.Keys.OrderBy(x => x);
                foreach (var key in keys)
                {
                    Console.WriteLine(key);
                    var fractionCount = 0;
                    var scoreSum = 0.0;
                    var logScoreSum = 0.0;
                    var wrappers = fractionToHits[key];
                    foreach (var wrapper in wrappers)
                    {
                        var score = wrapper.ScoreForDecoy;
                        fractionCount++;
                        scoreSum += score;
                        logScoreSum += Math.Log(score);
                    }

                    var estimate = new GammaQValueCalculator(1e-10, 1e-07).EstimateGamma(wrappers.Select(x => x.ScoreForDecoy).ToList()); var gamma = new Gamma(estimate.Shape, estimate.Rate);
                    if (gamma == null) throw new InvalidOperationException("Must use Gamma distribution.");
                    Console.WriteLine("  Count: {0}, Sum: {1}, LogSum: {2}, Shape: {3}, Scale: {4}", fractionCount, scoreSum, logScoreSum, gamma.Shape, gamma.Scale);
                    writer.WriteLine("{0},{1},{2},{3},{4},{5},{6}",
                        level, key, fractionCount, scoreSum, logScoreSum, gamma.Shape, gamma.Scale);
                }

                writer.Close();
            }

            return null;
        }

        /// <summary>
        /// Keeps the wrapper next to one of its confidences, so a merged q-value can be written
        /// back to the right wrapper.
        /// </summary>
        class WrapperConfidencePair
        {
            public WrapperConfidencePair(IMinimalHitWrapper wrapper, IQualitativeConfidence confidence)
            {
                this.Wrapper = wrapper;
                this.Confidence = confidence;
            }

            public IMinimalHitWrapper Wrapper { get; }
            public IQualitativeConfidence Confidence { get; }
        }

        /// <summary>
        /// Groups every local confidence by level and result set name. Within each level, each
        /// search's list is sorted by local q-value and merged with the others. The merged score
        /// becomes a global confidence on the wrapper that owns the pair.
        /// </summary>
        private void CalculateAndPopulateGlobalFdr(IEnumerable<FdrResult> fdrResults)
        {
            var levels = new MultiKeyDictionary<AggregationLevel, string, IList<WrapperConfidencePair>>();
            foreach (var result in fdrResults)
            {
                var resultSetName = result.ResultSet.Name;
                foreach (var wrapper in result.Wrappers)
                {
                    foreach (var qualitativeConfidence in wrapper.QualitativeConfidences)
                    {
                        var levelRawValue = qualitativeConfidence.AggregationLevel;
                        if (!levels.ContainsKey(levelRawValue, resultSetName))
                            levels.Add(levelRawValue, resultSetName, new List<WrapperConfidencePair>());
                        levels[levelRawValue, resultSetName].Add(new WrapperConfidencePair(wrapper, qualitativeConfidence));
                    }
                }
            }

            foreach (var level in levels.Keys)
            {
                var searchNodes = new List<IList<IHitScorePair<WrapperConfidencePair>>>();
                var searchNodesDict = levels[level];
                foreach (var searchNode in searchNodesDict.Keys)
                {
                    var wrappers = searchNodesDict[searchNode];
                    // Each search's list is sorted ascending by local q-value, and that q-value
                    // becomes the score passed to the merge.
                    searchNodes.Add(new List<IHitScorePair<WrapperConfidencePair>>(wrappers.OrderBy(x => x.Confidence.Qvalue).Select(x => new HitScorePair<WrapperConfidencePair>(x, x.Confidence.Qvalue.Value))));
                }

                // Gives the entity identity used when merging a level: ProteinEntry by
                // EntryAccession, Isoform by IsoformAccession, Proteoform by ProteoformHash.
                // ChemicalProteoform keeps a null comparer.
                FuncEqualityComparer<WrapperConfidencePair> distinctFunc = null;
                if (level == AggregationLevel.ProteinEntry)
                {
                    distinctFunc = new FuncEqualityComparer<WrapperConfidencePair>(x => x.Wrapper.EntryAccession.GetHashCode(), (x, y) => x.Wrapper.EntryAccession == y.Wrapper.EntryAccession);
                }
                else if (level == AggregationLevel.Isoform)
                {
                    distinctFunc = new FuncEqualityComparer<WrapperConfidencePair>(x => x.Wrapper.IsoformAccession.GetHashCode(), (x, y) => x.Wrapper.IsoformAccession == y.Wrapper.IsoformAccession);
                }
                else if (level == AggregationLevel.Proteoform)
                {
                    distinctFunc = new FuncEqualityComparer<WrapperConfidencePair>(x => x.Wrapper.ProteoformHash.GetHashCode(), (x, y) => x.Wrapper.ProteoformHash == y.Wrapper.ProteoformHash);
                }
                var qValuesRaw = QValueUtility.MergeAndCorrectQValues(searchNodes, distinctFunc).ToList();
                // Fixed at 1.0, so each global q-value equals the merged score.
                var dependencyCorrection = 1.0;
                Console.WriteLine(string.Format("Global FDR for {0}, dependency factor: {1}.", level, dependencyCorrection));
                foreach (var qValueResult in qValuesRaw)
                {
                    qValueResult.Hit.Wrapper.CreateAndAddGlobalQualitativeConfidence(qValueResult.Score * dependencyCorrection, level);
                }
            }
        }

        /// <summary>
        /// Keeps a hit only if a ChemicalProteoform or Proteoform global confidence has a
        /// GlobalQvalue no greater than the cutoff.
        /// </summary>
        private void FilterBasedOnFdrCutoff(List<FdrResult> results, double fdrCutoff)
        {
            foreach (var result in results)
            {
                // Together with the line below, this prints counts such as "Filtering search: 120
                // -> 87.".
                Console.Write(string.Format("Filtering {0}: {1} -> ", result.ResultSet.Name, result.Wrappers.Count));
                var wrappers = new List<IMinimalHitWrapper>();
                foreach (
                    var wrapper in
                    result.Wrappers.Where(x =>
                        x.QualitativeConfidences.Any(
                            y => (y.AggregationLevel == AggregationLevel.ChemicalProteoform || y.AggregationLevel == AggregationLevel.Proteoform) && y.IsGlobal() && y.GlobalQvalue <= fdrCutoff)))
                {
                    wrappers.Add(wrapper);
                }

                Console.WriteLine(string.Format("{0}.", wrappers.Count));
                // Replaces the list rather than editing it, so Load sees only the kept wrappers.
                result.Wrappers = wrappers;
            }
        }

        /// <summary>
        /// Exact-match lookup on the data file name; a miss throws with that name.
        /// </summary>
        private IDataFileResult FindDataFile(IMinimalHit minimalHit, Dictionary<string, IDataFileResult> dataFiles)
        {
            if (dataFiles.ContainsKey(minimalHit.DataFileName))
            {
                return dataFiles[minimalHit.DataFileName];
            }

            throw new Exception(string.Format("Can't find file ({0}) for hit.", minimalHit.DataFileName));
        }

        /// <summary>
        /// Handles precursor scans and fragment scans the same way. The scan list is turned into a
        /// cache key. A cached spectrum is reused by Id; otherwise a new spectrum is built from the
        /// scan headers and averaged data, inserted and cached. A null or empty scan list adds
        /// nothing for that kind.
        /// </summary>
        private ICollection<Spectrum> FindAndLoadSpectra(IResultRepository repo, IMinimalHit minimalHit, Dictionary<string, int> spectra, DataFile dataFile, IInstrumentDataFileReader fileReader)
        {
            var result = new List<Spectrum>();

            if (minimalHit.PrecursorScanNumbers != null && minimalHit.PrecursorScanNumbers.Count > 0)
            {
                var precursorHashCode = this.GetSpectrumHashCode(dataFile, minimalHit.PrecursorScanNumbers);
                if (spectra.ContainsKey(precursorHashCode))
                {
                    result.Add(Spectrum.CreateDummy(spectra[precursorHashCode]));
                }
                else
                {
                    // Detection type, and for fragments the fragmentation method of the first
                    // precursor, come from the first scan only.
                    var precursorScanInfo = fileReader.GetScanInfo(minimalHit.PrecursorScanNumbers.First());
                    var precursorSpectrum = new Spectrum(SpectrumType.Precursor) { DetectionType = precursorScanInfo.DetectionType };
                    foreach (var scanNumber in minimalHit.PrecursorScanNumbers)
                    {
                        precursorSpectrum.AddScanHeader(dataFile.GetScanHeader(scanNumber));
                    }
                    precursorSpectrum.AddSpectrumData(this.CreateMzSpectrumData(precursorSpectrum.ScanHeaders, fileReader));
                    result.Add(precursorSpectrum);
                    repo.BulkInsertSpectrum(precursorSpectrum);
                    // Caches the Id after BulkInsertSpectrum, so later hits with the same scans
                    // reuse this row.
                    spectra.Add(precursorHashCode, precursorSpectrum.Id);
                }
            }

            if (minimalHit.FragmentScanNumbers != null && minimalHit.FragmentScanNumbers.Count > 0)
            {
                var fragmentHashCode = this.GetSpectrumHashCode(dataFile, minimalHit.FragmentScanNumbers);
                if (spectra.ContainsKey(fragmentHashCode))
                {
                    result.Add(Spectrum.CreateDummy(spectra[fragmentHashCode]));
                }
                else
                {
                    var fragmentationScanInfo = fileReader.GetScanInfo(minimalHit.FragmentScanNumbers.First());
                    var fragmentationSpectrum = new Spectrum(SpectrumType.Fragmentation)
                    {
                        FragmentationMethodId = fragmentationScanInfo.Precursors.First().FragmentationMethodId,
                        DetectionType = fragmentationScanInfo.DetectionType
                    };
                    foreach (var scanNumber in minimalHit.FragmentScanNumbers)
                    {
                        fragmentationSpectrum.AddScanHeader(dataFile.GetScanHeader(scanNumber));
                    }
                    fragmentationSpectrum.AddSpectrumData(this.CreateMzSpectrumData(fragmentationSpectrum.ScanHeaders, fileReader));
                    result.Add(fragmentationSpectrum);
                    repo.BulkInsertSpectrum(fragmentationSpectrum);
                    spectra.Add(fragmentHashCode, fragmentationSpectrum.Id);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the key from the data file Id and the scans in their given order. For example,
        /// file 4 with scans 101 and 102 gives "4:101,102". The same scans in another order give a
        /// different key.
        /// </summary>
        private string GetSpectrumHashCode(DataFile dataFile, ICollection<int> scans)
        {
            return string.Format("{0}:{1}", dataFile.Id, string.Join(",", scans));
        }

        /// <summary>
        /// Averages the profile scans and centroids the result. If NoProfileSpectrumException is
        /// thrown, it averages the centroid data of each scan instead.
        /// </summary>
        private IMzSpectrum CreateMzSpectrumData(ICollection<IScanHeaderSummary> scanHeaders, IInstrumentDataFileReader fileReader)
        {
            try
            {
                var averagedProfile = this._averager.AverageProfile(fileReader, scanHeaders.Select(summary => summary.ScanIndex));
                return this._centroider.CalculateCentroidData(averagedProfile, null);
            }
            catch (NoProfileSpectrumException)
            {
                var orig = scanHeaders.Select(summary => fileReader.GetCentroidScanData(summary.ScanIndex)).ToList();
                return this._averager.Average(orig);
            }
        }

        /// <summary>
        /// Copies each data file from the data repository into the result repository and maps each
        /// of its scan headers by Id. A repeated scan header Id makes Add throw. The result
        /// repository is not committed here.
        /// </summary>
        private void InsertDataFilesAndCategories(IRepositoryFactory mergedFactory, IResultRepository repo, IDictionary<int, ScanHeader> oldScanHeaderIdMap)
        {
            using (var proRepo = mergedFactory.GetDataRepository(true))
            {
                foreach (var dataFile in proRepo.GetDataFiles())
                {
                    foreach (var scanHeader in dataFile.ScanHeaders)
                    {
                        oldScanHeaderIdMap.Add(scanHeader.Id, scanHeader);
                    }
                    repo.BulkInsertDataFile(dataFile);
                }
            }
        }

        /// <summary>
        /// Inserts the score types in list order in their own repository, commits, and returns them
        /// as an array for Load.
        /// </summary>
        private IScoreType[] GetAndLoadScoreTypes(IResultRepositoryFactory factory, IList<IScoreType> scoreTypes)
        {
            var scoreTypesArray = scoreTypes.ToArray();
            using (var repository = factory.GetResultRepository(true))
            {
                for (var i = 0; i < scoreTypesArray.Length; i++)
                {
                    repository.BulkInsertScoreType(scoreTypesArray[i]);
                }

                repository.Commit();
            }
            return scoreTypesArray;
        }
    }
}
