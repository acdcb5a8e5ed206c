/*
 * Gathers search results from every SQLite result database under the input directory that matches
 * FileSearchPattern, and turns them into merged result sets plus a list of the raw data files they
 * refer to. Subclasses supply the database-specific queries through the abstract members. Generate
 * visits the files one at a time and calls GetResultSets for each. GetResultSets pulls minimal
 * hits through GetMinimalHits, loads each hit's proteoform into the report database and groups the
 * hits by search name into target and decoy lists. GetHitsFromQuery is a shared helper for
 * subclasses that reduces ordered query rows to one MinimalHit per run, target and decoy bucket.
 */
using SQLite;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using TopDown.Biochemistry;
using TopDown.IO;
using TopDown.Proteomics;
using TopDown.Search;
using TopDown.Tools;
using TopDown.ResultReport;

namespace TopDown.Reporting
{
    /// <summary>
    /// Base for generators that read one kind of result database; a subclass fixes the file pattern
    /// and the SQL behind the abstract members.
    /// </summary>
    public abstract class ResultSetGeneratorBase
    {
        /// <summary>
        /// Root folder searched recursively for result databases; ConvertWrappersToHits also
        /// resolves result file names against it.
        /// </summary>
        protected readonly DirectoryInfo _inputDirectoryInfo;
        /// <summary>
        /// Folder used by GetDataFilePaths as a fallback location when a stored data file path does
        /// not exist.
        /// </summary>
        protected readonly DirectoryInfo _outputDirectoryInfo;
        /// <summary>
        /// Passed with the file list to TaskUtility.RunParallelOrSerialForEach in
        /// GetAllEntryAccessions.
        /// </summary>
        protected readonly ParallelOptions _po;
        /// <summary>
        /// A bucket in GetHitsFromQuery is dropped when totalFragmentMap gives its target fewer
        /// fragments than this value.
        /// </summary>
        protected readonly int _minimumFragmentsPerTarget;
        protected readonly int _minimumMatchingFragments;
        /// <summary>
        /// Lower bound, inclusive, on C-score for a hit to be flagged as characterized; defaults to
        /// 40.
        /// </summary>
        protected readonly double _cScoreCharacterizationCutoff;

        public abstract string FileSearchPattern { get; }
        /// <summary>
        /// Yields one tuple per hit in a result database; matchingFragmentFilter and the FDR flag
        /// are passed straight through from Generate.
        /// </summary>
        protected abstract IEnumerable<SearchNameHitHashPair> GetMinimalHits(SQLiteConnection conn, Func<string, int> matchingFragmentFilter, bool useEmpiricalPScoreForFDR);
        /// <summary>
        /// Decides whether the Empirical P-score column is visible in the score info built for each
        /// search.
        /// </summary>
        protected abstract bool HasEmpiricalPScore(SQLiteConnection conn);
        protected abstract bool HasProteoformLevel(SQLiteConnection conn);
        /// <summary>
        /// Turns wrappers back into full hit details using an open result database; the public
        /// overload opens that database by file name.
        /// </summary>
        protected abstract IEnumerable<IHitExtendedInfo> ConvertWrappersToHits(SQLiteConnection conn,
                                                                              IEnumerable<IMinimalHitWrapper> wrappers);

        /// <summary>
        /// Stores settings only; no file is touched until one of the public methods runs.
        /// </summary>
        public ResultSetGeneratorBase(DirectoryInfo inputDirectoryInfo,
                                      DirectoryInfo outputDirectoryInfo,
                                      ParallelOptions po,
                                      int minimumFragmentsPerTarget,
                                      int minimumMatchingFragments = 1,
                                      double cScoreCharacterizationCutoff = 40.0)
        {
            _inputDirectoryInfo = inputDirectoryInfo;
            _outputDirectoryInfo = outputDirectoryInfo;
            _po = po;
            _minimumFragmentsPerTarget = minimumFragmentsPerTarget;
            _minimumMatchingFragments = minimumMatchingFragments;
            _cScoreCharacterizationCutoff = cScoreCharacterizationCutoff;
        }

        /// <summary>
        /// Convenience overload with no cancellation and no progress reporting.
        /// </summary>
        public IEnumerable<string> GetAllEntryAccessions()
        {
            return GetAllEntryAccessions(CancellationToken.None, null);
        }

        /// <summary>
        /// Reads every Entry accession from all matching databases and returns each distinct value
        /// once, in no set order.
        /// </summary>
        public IEnumerable<string> GetAllEntryAccessions(CancellationToken cancellationToken, IProgress<double> progress)
        {
            var sql = "select e.AccessionNumber from Entry e;";
            // SearchOption.AllDirectories includes databases in nested subfolders, not just the
            // top level.
            var fileInfos = _inputDirectoryInfo.GetFiles(FileSearchPattern, SearchOption.AllDirectories);
            // Used as a concurrent set, since the per-file callback may run on several threads;
            // only the keys matter.
            var accessions = new ConcurrentDictionary<string, object>();
            TaskUtility.RunParallelOrSerialForEach(fileInfos, _po,
                (fileInfo, state) =>
                    {
                        // Cancellation skips the remaining files, so the keys gathered so far are
                        // returned without an exception.
                        if (cancellationToken.IsCancellationRequested) { return; }

                        Console.WriteLine("Process file: {0}", fileInfo.Name);
                        using (var conn = new SQLiteConnection(fileInfo.FullName, true))
                        foreach (var ar in conn.ExecuteReader(sql))
                        {
                            // TryAdd ignores an accession already added from another file, which
                            // removes duplicates across databases.
                            accessions.TryAdd(ar[0].GetSafeString(), null);
                        }
                    },
                count => progress?.Report(1.0 * count / fileInfos.Length),
                cancellationToken);
            // The keys are read after the loop has finished, so they reflect every file that was
            // processed.
            return accessions.Keys;
        }

        /// <summary>
        /// Convenience overload with no fragment filter, no cancellation, no progress, and the
        /// probability score used for FDR.
        /// </summary>
        public IResultSetGeneratorOutput Generate(IAccessionMapper mapper)
        {
            return Generate(mapper, null, string.Empty, CancellationToken.None, null, false);
        }

        /// <summary>
        /// Merges result sets from every matching database by search name and collects the data
        /// file paths they use.
        /// </summary>
        public IResultSetGeneratorOutput Generate(IAccessionMapper mapper,
                                                          Func<string, int> matchingFragmentFilter,
                                                          string tdReportPath,
                                                          CancellationToken cancellationToken,
                                                          IProgress<double> progress,
                                                          bool useEmpiricalPScoreForFDR = false)
        {
            //dataPath -> unused flag
            var dataMap = new ConcurrentDictionary<string, bool>();
            // Search name to accumulated result set; the first set seen under a name becomes the
            // target into which later sets are merged.
            var searches = new ConcurrentDictionary<string, IResultSet>();
            int done = 0;

            // Files are processed one after another in this loop, in the order GetFiles returns
            // them.
            var fileInfos = _inputDirectoryInfo.GetFiles(FileSearchPattern, SearchOption.AllDirectories);
            // The report database stays open across all files; the proteoform loader below writes
            // through this connection.
            using (var tdrConn = new SQLiteConnection(tdReportPath, true))
            {
                var proteoformLoader = new SQLiteProteoformLoader(tdrConn);
                foreach (var fileInfo in fileInfos)
                {
                    // Breaking here still returns a partial output made from the files already
                    // committed.
                    if (cancellationToken.IsCancellationRequested) { break; }
                    Console.WriteLine("Process file: {0}", fileInfo.Name);

                    // One transaction per result file keeps each file's proteoform writes
                    // together; the Commit below closes it before the next file starts.
                    tdrConn.BeginTransaction();
                    using (var conn = new SQLiteConnection(fileInfo.FullName, true))
                    {
                        foreach (var dataPath in GetDataFilePaths(conn))
                        {
                            // TryAdd makes a data path that several databases share appear only
                            // once in the output.
                            dataMap.TryAdd(dataPath, false);
                        }

                        //get all results and accumulate 
                        foreach (var resultSet in GetResultSets(conn, matchingFragmentFilter, useEmpiricalPScoreForFDR, proteoformLoader))
                        {

                            // When a search name is new, its result set is stored as is; when it
                            // is already present, its hit lists are appended to the stored set.
                            if (!searches.ContainsKey(resultSet.Name))
                            {
                                searches.TryAdd(resultSet.Name, resultSet);
                            }
                            else
                            {
                                // The stored set is changed in place, so the object returned from
                                // the first file ends up holding hits from all later files.
                                var desSet = searches[resultSet.Name];
                                desSet.ForwardHits.AddRange(resultSet.ForwardHits);
                                desSet.DecoyHits.AddRange(resultSet.DecoyHits);
                                // Parameters are merged only when both the incoming and the stored
                                // set have a parameter list; otherwise the incoming list is
                                // dropped.
                                if (resultSet.Parameters != null)
                                {
                                    desSet.Parameters?.AddRange(resultSet.Parameters);
                                }
                            }
                        }
                    }
                    tdrConn.Commit();

                    Interlocked.Increment(ref done);
                    // Progress is the fraction of files done; for example, after the third of four
                    // files it reports 0.75.
                    progress?.Report(1.0 * done / fileInfos.Length);
                }

                return new ResultSetGeneratorOutput(searches.Values, dataMap.Keys);
            }

        }
        /// <summary>
        /// Search Path  -> ResultSet
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        private IEnumerable<IResultSet> GetResultSets(SQLiteConnection conn,
                                              Func<string, int> matchingFragmentFilter,
                                              bool useEmpiricalPScoreForFDR,
                                              SQLiteProteoformLoader proteoformLoader)
        {
            // Search name maps to a pair of lists: first the target hits, then the decoy hits.
            var searchNameHitHash = new Dictionary<string, Tuple<List<IHitHash>, List<IHitHash>>>();
            var hits = GetMinimalHits(conn, matchingFragmentFilter, useEmpiricalPScoreForFDR);
            // Deconstruction follows the positional order of SearchNameHitHashPair, so reordering
            // that record's parameters changes what each variable receives here.
            foreach (var (searchName, isDecoy, scoreToWrite, isCharacterized, dataFileName, resultFileName,
                          hitId, proteoform) in hits)
            {
                // Every hit, decoy or not, is loaded through the report connection to obtain its
                // chemical, biological, isoform and entry ids.
                var state = proteoformLoader.LoadChemicalProteoform(proteoform, false);
                // The list pair is created the first time a search name appears, so each key
                // always has both lists, even if one of them stays empty.
                if (!searchNameHitHash.ContainsKey(searchName))
                {
                    searchNameHitHash.Add(searchName, Tuple.Create(
                        new List<IHitHash>(), new List<IHitHash>()));
                }
                var (matchHits, decoyHits) = searchNameHitHash[searchName];

                // Keeps only the ids from the load state together with the score, characterization
                // flag and file names, not the full proteoform.
                var hitHash = HitHash.CreateFromProteoformLoadState(state, scoreToWrite, isCharacterized,
                    dataFileName, resultFileName, hitId);
                if (!isDecoy)
                {
                    matchHits.Add(hitHash);
                }
                else
                {
                    decoyHits.Add(hitHash);
                }
            }

            var results = new List<IResultSet>();
            // Yields one ResultSet per distinct search name found in this database, in the
            // dictionary's key order.
            foreach (var searchPath in searchNameHitHash.Keys)
            {
                // Both capability checks go back to the database for each search name; their
                // answers set the visibility of the last two score columns.
                var scoreInfo = GetScoreInfo(HasEmpiricalPScore(conn), HasProteoformLevel(conn));
                var (matchHits, decoyHits) = searchNameHitHash[searchPath];
                // The flag after the decoy list is false only for the search name that
                // IsDeltaMSearch recognizes.
                results.Add(new ResultSet(searchPath, true,
                    matchHits, decoyHits,
                    !IsDeltaMSearch(searchPath), scoreInfo.ScoreTypes, scoreInfo.DefaultScoreIndex,
                    scoreInfo.DecoyScoreIndex, scoreInfo.ScoreVisibilityFlags));

            }
            return results;
        }

        /// <summary>
        /// Compact per-hit record; being a record, it compares by value across all nine fields.
        /// </summary>
        private record HitHash(double ScoreForDecoy, int ChemicalProteoformId, int BiologicalProteoformId,
            int IsoformId, int EntryId, bool IsCharacterized, string DataFileName, string ResultFileName, int HitId)
            : IHitHash
        {
            /// <summary>
            /// Copies the four ids from the load state, so the ids in a HitHash match the rows the
            /// loader resolved or created.
            /// </summary>
            public static IHitHash CreateFromProteoformLoadState(ProteoformLoadState state, double scoreForDecoy,
                bool isCharacterized, string dataFileName, string resultFileName, int hitId)
            {
                return new HitHash(scoreForDecoy, state.ChemicalProteoformId, state.BiologicalProteoformId,
                    state.IsoformId, state.EntryId, isCharacterized, dataFileName, resultFileName, hitId);
            }
        }

        /// <summary>
        /// Row shape that GetHitsFromQuery reads; one instance describes one candidate hit for a
        /// target within a processing run.
        /// </summary>
        internal class MinimalHitBean
        {
            public int TargetId { get; set; }
            public string ProteoformSequence { get; set; }
            public string ModificationHash { get; set; }
            public string NTerminalModificationSetId { get; set; }
            public int NTerminalModificationId { get; set; }
            public string CTerminalModificationSetId { get; set; }
            public int CTerminalModificationId { get; set; }
            public string IsoformAccession { get; set; }
            public string EntryAccession { get; set; }
            public bool IsDecoy { get; set; }
            public double ProbabilityScore { get; set; }
            public double EmpiricalPScore { get; set; }
            public int ProcessingRunId { get; set; }
            public string ProcessingRunDescription { get; set; }
            public string EntryDesc { get; set; }
            public int StartIndex { get; set; }
            public int EndIndex { get; set; }
            public double CScore { get; set; }
            public double MonoisotopicMass { get; set; }
            public double AverageMass { get; set; }
            public int BiologicalProteoformId { get; set; }
            public int FragmentCoverageId { get; set; }
            public string FileName { get; set; }
            public string IsoformDescription { get; set; }
            public string IsoformSequence { get; set; }
            public int TaxonId { get; set; }
            public int MatchedTheoreticalFragmentsCount { get; set; }
            public int HitId { get; set; }
        }

        /// <summary>
        /// Query to retrieve filtered hits from results database.  Assumes that the results
        /// are ordered by ProcessingRunId, TargetId, IsDecoy, ProbabilityScore desc.
        /// </summary>
        internal IEnumerable<MinimalHit> GetHitsFromQuery(IEnumerable<MinimalHitBean> rows,
                                                          Func<string, int> matchingFragmentFilter,
                                                          Dictionary<int, int> totalFragmentMap,
                                                          Dictionary<int, ICollection<IProteinFeature>>
                                                              appliedSequenceFeatureMap,
                                                          bool useEmpiricalPScoreForFDR)
        {
            // Set to -1 and false so that the first row always starts a new bucket, as long as
            // real run and target ids are not -1.
            var currentTargetId = -1;
            var currentRunId = -1;
            var currentIsDecoy = false;
            foreach (var row in rows)
            {
                var targetId = row.TargetId;
                var isDecoy = row.IsDecoy;

                //database is queried and results are ordered by ProcessingRunId, TargetId, IsDecoy, 
                // and MatchedTheoreticalFragmentsCount desc.  So the first time we see a new processing run
                // or target, we need to update our state variables and check if the first row satisfies our requirements
                //(if not, we will just continue until we see a new run or target to check).
                if (row.TargetId != currentTargetId || row.ProcessingRunId != currentRunId ||
                    row.IsDecoy != currentIsDecoy)
                {
                    currentTargetId = row.TargetId;
                    currentRunId = row.ProcessingRunId;
                    currentIsDecoy = row.IsDecoy;

                    //check if run satisfies a user-defined threshold for best number of PrSMs per spectra
                    if (matchingFragmentFilter != null &&
                        !row.IsDecoy &&
                        row.MatchedTheoreticalFragmentsCount <
                        matchingFragmentFilter(row.ProcessingRunDescription))
                    {
                        //continue to next bucket if the best PrSM per spectrum does not meet the user's filtering requirements.
                        continue;
                    }

                    // The indexer throws KeyNotFoundException if the map has no entry for the
                    // target, so the caller must cover every target id in the rows.
                    if (totalFragmentMap[targetId] < _minimumFragmentsPerTarget)
                    {
                        //continue to next bucket if there are not enough matching fragments.
                        continue;//go to next chemical proteoform group
                    }
                }
                else
                {
                    //only the first row of each bucket is considered
                    continue;
                }

                var proteoformSequence = row.ProteoformSequence;
                if (proteoformSequence == null)
                {
                    // A missing sequence fails the whole enumeration at this row rather than
                    // skipping it.
                    throw new Exception("Can't create minimal hit without a sequence.");
                }

                //C-term and N-term modifications
                IModificationIdentifier nTermMod = null;
                // A terminal modification is created only when its set id is non-empty; the
                // numeric id alone is ignored.
                if (!string.IsNullOrEmpty(row.NTerminalModificationSetId))
                {
                    nTermMod = new ModificationIdentifier(row.NTerminalModificationSetId, row.NTerminalModificationId);
                }
                IModificationIdentifier cTermMod = null;
                if (!string.IsNullOrEmpty(row.CTerminalModificationSetId))
                {
                    cTermMod = new ModificationIdentifier(row.CTerminalModificationSetId, row.CTerminalModificationId);
                }

                if (row.ProcessingRunDescription == null || row.FileName== null)
                {
                    throw new Exception("Can't create minimal hit without a search name and file name.");
                }

                // Built lazily: each hit is created only when the caller pulls the next item from
                // this iterator.
                var hit = new MinimalHit(row.ProcessingRunDescription, row.FileName)
                {
                    ProteoformSequence = proteoformSequence,
                    Modifications = row.ModificationHash.CreateModificationsFromHash().ToList(),
                    NTerminalModification = nTermMod,
                    CTerminalModification = cTermMod,
                    EntryAccession = row.EntryAccession,
                    IsoformAccession = row.IsoformAccession,
                    IsDecoy = isDecoy,
                    ScoreForDecoy = -Math.Log10(
                        useEmpiricalPScoreForFDR ? row.EmpiricalPScore : row.ProbabilityScore),
                    IsCharacterized = row.CScore >= _cScoreCharacterizationCutoff,
                    EntryDescription = row.EntryDesc,
                    StartIndex = row.StartIndex,
                    EndIndex = row.EndIndex,
                    TheoreticalMassMonoisotopic = row.MonoisotopicMass,
                    TheoreticalMassAverage = row.AverageMass,
                    IsoformDescription = row.IsoformDescription,
                    IsoformSequence = row.IsoformSequence,
                    TaxonId = row.TaxonId,
                    HitId = row.HitId
                };
                //if we have data for a DB Search for cleavages, we populate the fields.
                //this overrides the starting index and end index of the fragment if there
                //is a known cleavage and also tells us whether or not the cleavage was
                //endogenous (or exogenous like ETD fragmentation).
                var id = row.BiologicalProteoformId;
                // Features are keyed by biological proteoform id, not by target id.
                if (appliedSequenceFeatureMap.ContainsKey(id))
                {
                    foreach (var sequenceFeature in appliedSequenceFeatureMap[id])
                    {
                        if (sequenceFeature.Type == ProteinFeatureType.EndogenousCleavageProduct)
                        {
                            // The start can only move later; for a hit starting at 10 and a
                            // cleavage feature starting at 25, the start becomes 25, while the end
                            // is taken from the feature as is.
                            hit.StartIndex = Math.Max(sequenceFeature.StartIndex, hit.StartIndex);
                            // If several endogenous cleavage features apply, each overwrites the
                            // end, flag and description in turn, so the last one in the collection
                            // wins.
                            hit.EndIndex = sequenceFeature.EndIndex;
                            hit.IsEndogenousCleavage = true;
                            hit.ProteoformDescription = sequenceFeature.Description;
                        }
                        else
                        {
                            // The list is created on the first non-cleavage feature, so a hit with
                            // no such feature keeps a null list.
                            hit.AppliedSequenceFeatures ??= new List<IProteinFeature>();

                            hit.AppliedSequenceFeatures.Add(sequenceFeature);
                        }
                    }
                }
                yield return hit;
            }
        }

        /// <summary>
        /// The comparison is exact and case-sensitive; any other search name returns false.
        /// </summary>
        private bool IsDeltaMSearch(string searchName)
        {
            return searchName == "Find Unexpected Modifications";
        }

        private ScoreInfo GetScoreInfo(bool hasEmpPScore, bool hasProteoformLevel)
        {
            // Positions matter: indexes 0 and 1 below and every visibility flag refer to entries
            // by their place in this list.
            var scoreTypes = new List<IScoreType>
            {
                new ScoreType("P-score", "Cyralix P-score", "cyralix_pScore", "g2",
                    1E-4, 1E-100, true, ScoreDirection.Ascending),
                new ScoreType("-LOG P-score", "Cyralix -LOG P-score", "cyralix_negLog_pScore",
                    "g4", 4, 100, false, ScoreDirection.Descending),
                new ScoreType("E-value", "Cyralix E-value", "cyralix_eValue", "g2", 1E-8,
                    1E-100, true, ScoreDirection.Ascending),
                new ScoreType("C-score", "Cyralix C-score", "cyralix_cScore", "g4",
                    0, 40, false, ScoreDirection.Descending),
                new ScoreType("% Cleavages", "Percentage of Inter-Residue Cleavages Observed",
                    "cyralix_interResidueCleavages", "p0", 0.05, 0.5, false,
                    ScoreDirection.Descending),
                new ScoreType("Empirical P-score", "Empirical P-score", "empirical_pScore",
                    "g2", 1E-4, 1E-100, true, ScoreDirection.Ascending),
                new ScoreType("Proteoform Level", "Proteoform Level", "proteoform_level",
                    "g0", 5, 1, false, ScoreDirection.Ascending)
            };
            // Default score is P-score at index 0 and decoy score is -LOG P-score at index 1, the
            // same negative log scale used for ScoreForDecoy; flags hide index 1 and show the
            // empirical and proteoform level columns only when the database has them.
            return new ScoreInfo(scoreTypes, 0, 1,
                new bool[] { true, false, true, true, true, hasEmpPScore, hasProteoformLevel });
        }

        /// <summary>
        /// Resolves each DataFile row to a path that exists on disk; rows that cannot be resolved
        /// are left out, except in the case that throws below.
        /// </summary>
        private IEnumerable<string> GetDataFilePaths(SQLiteConnection conn)
        {
            var list = new List<string>();
            var sql = "select f.FilePath, f.Name from DataFile f;";

            foreach (var row in conn.ExecuteReader(sql))
            {
                //get path + data search path
                var filePath = row[0] as string;
                var fileName = row[1] as string;

                // First choice is the stored path, as long as that file exists.
                if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                {
                    list.Add(filePath);
                }
                else if (!string.IsNullOrEmpty(fileName))
                {
                    // Second choice: the name directly in the output folder, for example
                    // <output>/run1.raw.
                    filePath = Path.Combine(_outputDirectoryInfo.FullName, fileName);
                    if (File.Exists(filePath))
                    {
                        list.Add(filePath);
                    }
                    else
                    {
                        var ext = Path.GetExtension(fileName);
                        var fileNameNoExtension = fileName.Substring(0, fileName.Length - ext.Length);
                        // Third choice: a subfolder named after the file without its extension,
                        // for example <output>/run1/run1.raw; if that also fails, the row is
                        // skipped silently.
                        filePath = Path.Combine(_outputDirectoryInfo.FullName, fileNameNoExtension, fileName);
                        if (File.Exists(filePath))
                        {
                            list.Add(filePath);
                        }
                    }
                }
                else
                {
                    // Reached only when the stored path is empty or missing and the name is empty,
                    // so the message carries no usable name.
                    throw new Exception("Could not find file: " + fileName + ".");
                }
            }
            return list;
        }

        /// <summary>
        /// Opens the named result database under the input directory and streams converted hits
        /// from it.
        /// </summary>
        public IEnumerable<IHitExtendedInfo> ConvertWrappersToHits(string resultFileName, IEnumerable<IMinimalHitWrapper> wrappers)
        {
            var resultPath = Path.Combine(_inputDirectoryInfo.FullName, resultFileName);
            // With a using declaration inside an iterator, the connection stays open until
            // enumeration ends or the enumerator is disposed, so callers should finish or dispose
            // the sequence.
            using var conn = new SQLiteConnection(resultPath, true);
            foreach (var hit in ConvertWrappersToHits(conn, wrappers))
            {
                yield return hit;
            }
        }

        /// <summary>
        /// Row shape for per-hit score details keyed by TargetId and HitId, holding the same score
        /// kinds that GetScoreInfo lists plus the observed precursor mass.
        /// </summary>
        internal class HitExtendedInfoBean
        {
            public int TargetId { get; set; }
            public int ProteoformSequenceLength { get; set; }
            public double ProbabilityScore { get; set; }
            public double EmpiricalPScore { get; set; }
            public double ExpectedValueScore { get; set; }
            public double ProteoformLevel { get; set; }
            public double CScore { get; set; }
            public double ObservedPrecursorMass { get; set; }
            public MassType ObservedPrecursorMassType { get; set; }
            public int HitId { get; set; }
        }
        /// <summary>
        /// Bundles score columns, the default and decoy indexes, and per-column visibility for
        /// passing into ResultSet.
        /// </summary>
        private class ScoreInfo
        {
            public IList<IScoreType> ScoreTypes { get; }
            public int DefaultScoreIndex { get; }
            public int DecoyScoreIndex { get; }
            public IList<bool> ScoreVisibilityFlags { get; }

            public ScoreInfo(IList<IScoreType> scoreTypes, int defaultScoreIndex, int decoyScoreIndex, IList<bool> scoreVisibilityFlags)
            {
                ScoreTypes = scoreTypes;
                DefaultScoreIndex = defaultScoreIndex;
                DecoyScoreIndex = decoyScoreIndex;
                ScoreVisibilityFlags = scoreVisibilityFlags;
            }
        }

        /// <summary>
        /// Light hit that serves as its own chemical proteoform, biological proteoform, isoform
        /// summary and entry summary; the navigation properties return this same object.
        /// </summary>
        internal class MinimalHit : IResultChemicalProteoform, IChemicalProteoform, IDualMass,
            IBiologicalProteoform, IProteinIsoformSummary, IProteinEntrySummary
        {
            public MinimalHit(string searchName, 
                string dataFileName)
            {
                SearchName = searchName;
                DataFileName = dataFileName;
            }

            /// <summary>
            /// An absent sequence reads as empty through this interface instead of as null.
            /// </summary>
            string IChemicalProteoform.Sequence => ProteoformSequence ?? string.Empty;

            public string DataFileName { get; }

            public string SearchName { get; set; }
            public int HitId { get; set; }
            public bool IsDecoy { get; set; }

            public string EntryAccession { get; set; }
            public string EntryDescription { get; set; }
            public string IsoformAccession { get; set; }
            public string IsoformDescription { get; set; }
            public string IsoformSequence { get; set; }

            public string ProteoformSequence { get; set; }
            public double TheoreticalMassMonoisotopic { get; set; }
            public double TheoreticalMassAverage { get; set; }

            //PRSM data
            public int StartIndex { get; set; }
            public int EndIndex { get; set; }
            public bool IsEndogenousCleavage { get; set; }
            public string ProteoformDescription { get; set; }
            public ICollection<IProteinFeature> AppliedSequenceFeatures { get; set; }
            public double ScoreForDecoy { get; set; }
            public bool IsCharacterized { get; set; }
            
            /// <summary>
            /// Returns the same object, so changes made through one interface view are seen through
            /// all the others.
            /// </summary>
            public IBiologicalProteoform BiologicalProteoform => this;
            public IModificationIdentifier NTerminalModification { get; set; }
            public IModificationIdentifier CTerminalModification { get; set; }
            /// <summary>
            /// Un-ordered collection of modification instances on this biological proteoform which may
            /// not reflect the true nature of this proteoform.  For example, a natural variant may be
            /// be defined by two point mutations that correspond to two modificaiton instances, e.g.
            /// X->A mutation as one modification, and A->Y mutation as a second modification.  In this case,
            /// the instances we cannot rearrange the collection of instance into an amino acid sequence to
            /// retrieve the correct protein sequence for this proteoform, i.e. resultant sequence tag will be X->Y
            /// after applying our modifications. 
            /// </summary>
            public ICollection<IIndexedModificationIdentifier> Modifications { get; set; }
            /// <summary>
            /// Any mass type other than Monoisotopic returns the average mass.
            /// </summary>
            public double GetMass(MassType massType)
            {
                return massType == MassType.Monoisotopic ? TheoreticalMassMonoisotopic : TheoreticalMassAverage;
            }

            public IProteinIsoformSummary Isoform => this;

            public IChemicalProteoform ChemicalProteoform => this;

            string IBiologicalProteoform.Description => ProteoformDescription ?? string.Empty;

            string IProteinIsoformSummary.Description => IsoformDescription ?? string.Empty;
            /// <summary>
            /// Accession and sequence are checked only when read through this interface, so a hit
            /// without them can be created and fails only when a consumer accesses them.
            /// </summary>
            string IProteinIsoformSummary.AccessionNumber => IsoformAccession ?? throw new Exception("Minimal Hit missing isoform accession.");
            string IProteinIsoformSummary.Sequence => IsoformSequence ?? throw new Exception("Minimal Hit missing isoform sequence.");

            public IProteinEntrySummary ProteinEntry => this;

            /// <summary>
            /// Unlike the isoform description, a missing entry description throws instead of
            /// falling back to empty.
            /// </summary>
            string IProteinEntrySummary.Description => EntryDescription ?? throw new Exception("Minimal Hit missing entry description.");

            string IProteinEntrySummary.AccessionNumber => EntryAccession ?? throw new Exception("Minimal Hit missing entry accession.");
            /// <summary>
            /// Nullable, although GetHitsFromQuery always assigns a value from the row.
            /// </summary>
            public int? TaxonId { get; set; }
        }


        /// <summary>
        /// Tuple that GetMinimalHits yields; GetResultSets deconstructs it by position, and IsDecoy
        /// chooses the list each hit is placed in.
        /// </summary>
        protected record SearchNameHitHashPair(string SearchName, bool IsDecoy, double ScoreForDecoy, bool IsCharacterized, string DataFileName, string ResultFileName, int HitId, IResultChemicalProteoform Proteoform);
    }
}
