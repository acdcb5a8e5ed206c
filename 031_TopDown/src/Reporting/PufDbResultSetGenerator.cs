/*
 * Builds merged search result sets from SQLite result databases found by a recursive "*.pufdb"
 * search of the input directory, and later expands chosen hits into full score and ion detail.
 * Generate opens the report database and, inside one transaction, walks each input database in
 * turn. For each one it gathers data file paths and streams one best hit per target, search and
 * decoy flag through GetMinimalHits and GetHitsFromQuery. It then resolves each hit through the
 * shared proteoform loader into a compact hash and merges the result sets by search name.
 * ConvertWrappersToHits is a second pass over a single database: it looks hits up by id and pairs
 * them with per-target scans and matched ions. The score order built in GetScoreInfo must match
 * the score array built for each extended hit.
 */
using SQLite;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TopDown.Biochemistry;
using TopDown.Proteomics;
using TopDown.Search;
using TopDown.Tools;
using TopDown.ResultReport;
using TopDownProteomics.Chemistry;

#pragma warning disable CS1591 // mute "Missing XML comment for publickly visible type or member"

namespace TopDown.Reporting
{
    /// <summary>
    /// The PufDbResultSetGenerator class is used to generate result sets from PuF database (pufdb) files.
    /// These files are created by top-down discovery / hit summarization tools which yield one or more .pufdb file per search (after completion of the search).
    /// </summary>
    public class PufDbResultSetGenerator : IResultSetGenerator
    {
        /// <summary>
        /// Searched recursively for input databases by every method except the public
        /// ConvertWrappersToHits, which joins a file name directly to this directory's path.
        /// </summary>
        protected readonly DirectoryInfo _inputDirectoryInfo;
        /// <summary>
        /// Used only to resolve data files whose stored path no longer exists; see
        /// GetDataFilePaths.
        /// </summary>
        protected readonly DirectoryInfo _outputDirectoryInfo;
        /// <summary>
        /// Decides in GetAllEntryAccessions whether files are read in parallel or one after
        /// another; Generate processes its files in a plain loop regardless.
        /// </summary>
        protected readonly ParallelOptions _po;
        /// <summary>
        /// A target whose fragment count from GetTotalIonsByTarget is below this value contributes
        /// no hits in GetHitsFromQuery.
        /// </summary>
        protected readonly int _minimumFragmentsPerTarget;
        /// <summary>
        /// Interpolated directly into the SQL of GetMinimalHits, so hits with fewer matched
        /// theoretical fragments never leave the database.
        /// </summary>
        protected readonly int _minimumMatchingFragments;
        /// <summary>
        /// A hit counts as characterized when its C-score is greater than or equal to this value;
        /// with the default of 40, a C-score of 40 qualifies and 39.9 does not.
        /// </summary>
        protected readonly double _cScoreCharacterizationCutoff;

        /// <summary>
        /// Only stores its arguments; no file or database is touched until a query method runs.
        /// </summary>
        public PufDbResultSetGenerator(DirectoryInfo inputDirectoryInfo, DirectoryInfo outputDirectoryInfo, ParallelOptions po, int minimumFragmentsPerTarget, int minimumMatchingFragments = 1, double cScoreCharacterizationCutoff = 40)
        {
            _inputDirectoryInfo = inputDirectoryInfo;
            _outputDirectoryInfo = outputDirectoryInfo;
            _po = po;
            _minimumFragmentsPerTarget = minimumFragmentsPerTarget;
            _minimumMatchingFragments = minimumMatchingFragments;
            _cScoreCharacterizationCutoff = cScoreCharacterizationCutoff;
        }

        /// <summary>
        /// The leading "*" makes this a file-system wildcard; CanHandleResultFile strips it to
        /// match the ".pufdb" text.
        /// </summary>
        public string FileSearchPattern => $"*.pufdb";

        /// <summary>
        /// Convenience overload that cannot be cancelled and reports no progress.
        /// </summary>
        public async Task<IEnumerable<string>> GetAllEntryAccessions()
        {
            return await GetAllEntryAccessions(CancellationToken.None, null);
        }

        /// <summary>
        /// Collects the distinct, non-null entry accession numbers across every database under the
        /// input directory. The concurrent dictionary serves as a set because the per-file
        /// callbacks may run in parallel, and its values are ignored. The result has no guaranteed
        /// order, and after cancellation it holds whatever the finished files contributed.
        /// </summary>
        public async Task<IEnumerable<string>> GetAllEntryAccessions(CancellationToken cancellationToken, IProgress<double>? progress)
        {
            // Only the accession column is selected; rows whose accession is NULL are dropped in
            // the loop below.
            string sql = $"select e.AccessionNumber as AccessionNumber from Entry e;";
            FileInfo[] fileInfos = _inputDirectoryInfo.GetFiles(FileSearchPattern, SearchOption.AllDirectories);
            ConcurrentDictionary<string, object?> accessions = new();

            await TaskUtility.RunParallelOrSerialForEachAsync(
                fileInfos, _po, 
                async (fileInfo, state) =>
                {
                    // Files not yet started when cancellation is requested are skipped without an
                    // exception, so the method still returns normally with a partial set.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    Console.WriteLine("Process file: {0}", fileInfo.Name);

                    // Each callback opens its own connection, so callbacks running in parallel
                    // never share one.
                    SQLiteAsyncConnection conn = new SQLiteAsyncConnection(fileInfo.FullName, true);

                    // Get the accessions in the current database and add them to the hash set.
                    foreach (EntryDto dto in await conn.QueryAsync<EntryDto>(sql))
                    {
                        if (dto.AccessionNumber is null)
                        {
                            continue;
                        }

                        // This could fail if the accession number is already in the set, but it doesn't matter for our purposes.
                        accessions.TryAdd(dto.AccessionNumber, null);
                    }
                },
                (count) => progress?.Report((double)count / fileInfos.Length),
                cancellationToken);

            // Returns the key collection once every file callback has finished.
            return accessions.Keys;
        }

        /// <summary>
        /// Uses no fragment filter, probability-score based decoy scoring and an empty report path,
        /// and cannot be cancelled.
        /// </summary>
        public async Task<IResultSetGeneratorOutput> Generate(IAccessionMapper mapper)
        {
            return await Generate(mapper, null, string.Empty, CancellationToken.None, null, false);
        }

        /// <summary>
        /// All per-file work runs inside a single transaction on the report database at
        /// tdReportPath, because the proteoform loader works through that connection. Input
        /// databases are opened one at a time. Result sets that share a search name across files
        /// are merged, so the output holds one result set per distinct search name. A cancellation
        /// request stops the loop before the next file, and the partial merge is still returned.
        /// </summary>
        public async Task<IResultSetGeneratorOutput> Generate(IAccessionMapper mapper, Func<string, int>? matchingFragmentFilter, string tdReportPath, CancellationToken cancellationToken, IProgress<double>? progress, bool useEmpiricalPScoreForFDR = false)
        {
            // Serves as a set of data file paths; the bool values are never read, so a path found
            // in several databases appears only once.
            ConcurrentDictionary<string, bool> filePaths = new ConcurrentDictionary<string, bool>();

            var outputConnection = new SQLiteAsyncConnection(tdReportPath, true);
            ConcurrentDictionary<string, IResultSet> resultSets = new ConcurrentDictionary<string, IResultSet>();

            // A one-element array, so that Interlocked.Increment has an array element it can
            // reference from inside the lambda.
            int[] progressArray = new int[1];

            FileInfo[] fileInfos = _inputDirectoryInfo.GetFiles(FileSearchPattern, SearchOption.AllDirectories);
            // Files are walked serially here because all of them share the one transactional
            // connection and the one proteoform loader.
            await outputConnection.RunInTransactionAsync((conn) =>
                {
                    // One loader is reused for every input file, so proteoforms already seen in
                    // earlier files are served from its cache.
                    SQLiteProteoformLoader proteoformLoader = new SQLiteProteoformLoader(conn);

                    foreach (FileInfo fileInfo in fileInfos)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            break;
                        }

                        Console.WriteLine("Process file: {0}", fileInfo.Name);

                        using (SQLiteConnection fileConnection = new SQLiteConnection(fileInfo.FullName, true))
                        {
                            // Gets the data file paths in the current database and add them to the collection.
                            foreach (string dataFilePath in GetDataFilePaths(fileConnection))
                            {
                                // TryAdd quietly ignores a path that an earlier database already
                                // supplied.
                                filePaths.TryAdd(dataFilePath, false);
                            }

                            // Produce result sets for the current database and merge them into the corresponding result set for the target output file.
                            foreach (IResultSet rsCurrent in GetResultSets(fileConnection, matchingFragmentFilter, useEmpiricalPScoreForFDR, proteoformLoader))
                            {
                                // The first result set seen for a name becomes the accumulator, so
                                // its flags and score settings are the ones kept; later sets with
                                // the same name only contribute hits and parameters.
                                if (!resultSets.ContainsKey(rsCurrent.Name))
                                {
                                    resultSets.TryAdd(rsCurrent.Name, rsCurrent);
                                    continue;
                                }

                                var rsTotal = resultSets[rsCurrent.Name];
                                rsTotal.ForwardHits.AddRange(rsCurrent.ForwardHits);
                                rsTotal.DecoyHits.AddRange(rsCurrent.DecoyHits);

                                // Parameters are appended only when both the new set and the
                                // accumulator carry a parameter list; if the accumulator's list is
                                // null, the new parameters are dropped.
                                if (rsCurrent.Parameters != null)
                                {
                                    rsTotal.Parameters?.AddRange(rsCurrent.Parameters);
                                }
                            }
                        }

                        // Counts completed files; with 8 files, finishing the third one reports
                        // 0.375.
                        Interlocked.Increment(ref progressArray[0]);
                        progress?.Report((double)progressArray[0] / fileInfos.Length);
                    }
                });

            // The file paths include those from every processed database, even one that produced
            // no result sets.
            return new ResultSetGeneratorOutput(resultSets.Values, filePaths.Keys);
        }

        // This method runs a query over the Hit and related tables to extract the minimal information that we
        // need to group and sort the rows.  Then we bring back that information into memory and do the grouping.
        // The advantage of this approach is that the filtering for join tables can happen in SQL because it
        // isn't required in post-processing.  Overall, this approach should give us better performance than just running a
        // query against the whole set of information and then grouping / sorting in memory.
        private IEnumerable<IResultSet> GetResultSets(SQLiteConnection conn, Func<string, int>? matchingFragmentFilter, bool useEmpiricalPScoreForFDR, SQLiteProteoformLoader proteoformLoader)
        {
            // Maps each search name to a pair of lists: Item1 holds the forward hits and Item2 the
            // decoy hits.
            Dictionary<string, Tuple<List<IHitHash>, List<IHitHash>>> resultSetsByName = new Dictionary<string, Tuple<List<IHitHash>, List<IHitHash>>>();

            // Enumerating here drives the lazy query in GetMinimalHits, so rows stream from the
            // database one at a time instead of being loaded all at once.
            foreach (SearchNameHitHashPair pair in GetMinimalHits(conn, matchingFragmentFilter, useEmpiricalPScoreForFDR))
            {
                // This will cause the proteoform load state to be loaded from the database and cached for future use.
                ProteoformLoadState state = proteoformLoader.LoadChemicalProteoform(pair.Proteoform);

                if (!resultSetsByName.ContainsKey(pair.SearchName))
                {
                    resultSetsByName.Add(pair.SearchName, Tuple.Create(new List<IHitHash>(), new List<IHitHash>()));
                }

                var target = resultSetsByName[pair.SearchName];
                // Only the ids from the load state, the decoy score, the characterization flag,
                // the file names and the hit id are kept; the full MinimalHit is not kept past
                // this point.
                IHitHash hit = HitHash.CreateFromProteoformLoadState(state, pair.ScoreForDecoy, pair.IsCharacterized, pair.DataFileName, pair.ResultFileName, pair.HitId);

                if (pair.IsDecoy)
                {
                    target.Item2.Add(hit);
                }
                else
                {
                    target.Item1.Add(hit);
                }
            }

            var resultSets = new List<IResultSet>();

            /* NOTE: default behavior, initial score search criteria, and colors by index */
            foreach (string searchName in resultSetsByName.Keys)
            {
                // Both flags come from counts over the whole database, so every result set built
                // from this file gets the same visibility flags.
                ScoreInfo scoreInfo = GetScoreInfo(HasEmpiricalPScore(conn), HasProteoformLevel(conn));

                var pair = resultSetsByName[searchName];

                // The fifth argument is true for every search except the one recognised by
                // IsDeltaMSearch.
                resultSets.Add(new ResultSet(
                    searchName,
                    true,
                    pair.Item1, //forward
                    pair.Item2, //decoy
                    !this.IsDeltaMSearch(searchName),
                    scoreInfo.ScoreTypes, // e.g. p-score, -log p-score, etc.
                    scoreInfo.DefaultScoreIndex,
                    scoreInfo.DecoyScoreIndex,
                    scoreInfo.ScoreVisibilityFlags
                    ));
            }

            // Result sets are built eagerly into a list, unlike the lazy hit streams, so the
            // database has been fully read by the time this returns.
            return resultSets;
        }

        /// <summary>
        /// Returns the minimal information required to produce a set of ResultSetGeneratorOutput objects.
        /// This method doesn't hydrate the HitHash objects, because there may be excess information 
        /// that gets pulled from the database that will slow us down.  The HitHash objects will be
        /// hydrated later in the processing pipeline.
        /// </summary>
        protected IEnumerable<SearchNameHitHashPair> GetMinimalHits(SQLiteConnection conn, Func<string, int>? matchingFragmentFilter, bool useEmpiricalPScoreForFDR)
        {
            bool hasProteoformLevel = conn.GetTableInfo("Hit").Any(x => x.Name == "ProteoformLevel");
            // The WHERE clause applies the minimum of matched fragments. The ORDER BY sorts rows
            // by target, then search, then decoy flag, with the lowest probability score first in
            // each group. GetHitsFromQuery relies on exactly this order to keep one hit per group.
            string sql = $@"
select t.Id as TargetId, 
       p.Sequence as ProteoformSequence,
       p.ModificationHash,
       p.NTerminalModificationSetId, 
       p.NTerminalModificationId,
       p.CTerminalModificationSetId, 
       p.CTerminalModificationId,
       i.AccessionNumber AS IsoformAccession, 
       e.AccessionNumber AS EntryAccession,
       h.IsDecoy,
       h.ProbabilityScore,
       h.EmpiricalPScore,
       s.Id as ProcessingRunId,
       s.Name as ProcessingRunDescription,
       e.Description as EntryDesc,
       bio.StartIndex,
       bio.EndIndex,
       h.CScore,
       p.MonoisotopicMass,
       p.AverageMass,
       bio.Id as BiologicalProteoformId,
       h.Id as FragmentCoverageId,
       f.Name as FileName,
       i.Description as IsoformDescription,
       i.Sequence as IsoformSequence,
       e.TaxonId,
       h.MatchedTheoreticalFragmentsCount,
       h.Id as HitId
from Hit h
inner join ChemicalProteoform p on p.Id = h.ChemicalProteoformId
inner join BiologicalProteoform bio on bio.ChemicalProteoformId = p.Id
inner join Isoform i on i.Id = bio.IsoformId
inner join Entry e on e.Id = i.EntryId
inner join SearchInstance si on si.Id = h.SearchInstanceId
inner join Search s on s.Id = si.SearchId
inner join Target t on t.Id = si.TargetId
inner join DataFile f on f.Id = t.DataFileId
where h.MatchedTheoreticalFragmentsCount >= {_minimumMatchingFragments}
order by t.Id, s.Id, h.IsDecoy, h.ProbabilityScore;";

            // Both lookups are read once per database before streaming starts; being inside an
            // iterator, they run only when the caller first enumerates the result.
            Dictionary<int, int> totalFragmentsByTarget = GetTotalIonsByTarget(conn);
            Dictionary<int, ICollection<IProteinFeature>> proteinFeatureMap = GetAppliedSequenceFeatures(conn);

            // The rows from the database are returned in proper order for grouping and sorting, and
            // because the ORDER BY clause adds a minimal cost to the query.  If we put that ORDER BY
            // outside of the query for maximum flexibility, then we would have to do the grouping on
            // the in-memory set of hits instead.  It seems more cost advantageous to pull back more
            // data in sorted order from the database than to pull back less flexible data and then
            // sort it ourselves.
            foreach (MinimalHit hit in GetHitsFromQuery(conn.DeferredQuery<MinimalHitBean>(sql), matchingFragmentFilter, totalFragmentsByTarget, proteinFeatureMap, useEmpiricalPScoreForFDR))
            {
                // Interning makes all hits from the same data file or database share one string
                // instance, which saves memory across many hash objects holding these names.
                string dataFileName = string.Intern(hit.DataFileName);
                // The result file name recorded for each hit is the full path of the database it
                // was read from.
                string resultFileName = string.Intern(conn.DatabasePath);
                // The MinimalHit itself travels as the proteoform, so that GetResultSets can hand
                // it to the loader.
                yield return new SearchNameHitHashPair(hit.SearchName, hit.IsDecoy, hit.ScoreForDecoy, hit.IsCharacterized, dataFileName, resultFileName, hit.HitId, hit);
            }
        }

        /// <summary>
        /// Counts every Fragment row under each target across all of its fragment sets. Because of
        /// the inner joins, a target without fragment sets or fragments has no key in the result.
        /// </summary>
        private Dictionary<int, int> GetTotalIonsByTarget(SQLiteConnection conn)
        {
            Dictionary<int, int> result = new Dictionary<int, int>();
            string sql = $@"
select t.Id as TargetId,
       count(*) as TotalFragments
from Target t
inner join FragmentSet s on s.TargetId = t.Id
inner join Fragment f on f.FragmentSetId = s.Id
group by t.Id;";

            foreach (FragmentCoverageIdDto dto in conn.Query<FragmentCoverageIdDto>(sql))
            {
                // Add cannot meet a duplicate key because the query groups by target id.
                result.Add(dto.TargetId, dto.TotalFragments);
            }

            return result;
        }

        /// <summary>
        /// Groups applied sequence features by biological proteoform id. Each row becomes a range
        /// feature for endogenous cleavage types, a single-position variant for sequence
        /// variations, or an insertion or deletion. Rows of any other type add nothing, yet the
        /// proteoform still gets a list, which may stay empty.
        /// </summary>
        private Dictionary<int, ICollection<IProteinFeature>> GetAppliedSequenceFeatures(SQLiteConnection conn)
        {
            Dictionary<int, ICollection<IProteinFeature>> result = new Dictionary<int, ICollection<IProteinFeature>>();

            string sql = $@"
select f.BiologicalProteoformId as BiologicalProteoformId,
       f.StartIndex as StartIndex,
       f.EndIndex as EndIndex,
       f.Type as TypeId,
       f.OriginalType as OriginalType,
       f.Description as Description,
       f.ReplacementSequence as ReplacementSequence
from AppliedSequenceFeature f;";

            foreach (ProteinFeatureDto dto in conn.Query<ProteinFeatureDto>(sql))
            {
                int proteoformId = dto.BiologicalProteoformId;

                if (!result.ContainsKey(proteoformId))
                {
                    result.Add(proteoformId, new List<IProteinFeature>());
                }

                int startIndex = dto.StartIndex;
                int endIndex = dto.EndIndex;
                // The stored integer is cast directly to the enum, so the column is expected to
                // hold ProteinFeatureType values.
                ProteinFeatureType type = (ProteinFeatureType)dto.TypeId;
                string? originalType = dto.OriginalType?.ToString();
                string? description = dto.Description?.ToString();
                string? replacementSequence = dto.ReplacementSequence?.ToString();

                // ProteinFeature.IsEndogenousCleavage decides which types count as cleavages;
                // those keep both indexes, the type, the original type and the description.
                if (ProteinFeature.IsEndogenousCleavage(type))
                {
                    result[proteoformId].Add(ProteinFeature.CreateRangeProteinFeature(startIndex, endIndex, type, originalType, description));
                }
                else if (type == ProteinFeatureType.SequenceVariation)
                {
                    // Only the start index and replacement sequence are used, so a sequence
                    // variation is recorded at a single position.
                    result[proteoformId].Add(ProteinFeature.CreateSnp(startIndex, replacementSequence));
                }
                else if (type == ProteinFeatureType.InsertionOrDeletion)
                {
                    result[proteoformId].Add(ProteinFeature.CreateInDel(startIndex, endIndex, replacementSequence));
                }
            }

            return result;
        }

        /// <summary>
        /// Turns sorted query rows into MinimalHit objects, yielding only the first row of each run
        /// of rows that share target id, search id and decoy flag. Given the ORDER BY in
        /// GetMinimalHits, that row has the lowest probability score. Forward rows for target 7 and
        /// search 2 with scores 1e-20, 1e-9 and 1e-3 yield only the 1e-20 hit. The first decoy row
        /// for the same target and search then opens a new group and can yield a second hit.
        /// </summary>
        internal IEnumerable<MinimalHit> GetHitsFromQuery(IEnumerable<MinimalHitBean> rows, Func<string, int>? matchingFragmentFilter, Dictionary<int, int> totalFragmentMap, Dictionary<int, ICollection<IProteinFeature>> appliedSequenceFeatureMap, bool useEmpiricalPScoreForFDR)
        {
            // Sentinel values of -1 make the first row start a new group whenever the ids read
            // from the database are non-negative.
            int currentTargetId = -1;
            int currentRunId = -1;
            bool currentIsDecoy = false;

            foreach (MinimalHitBean row in rows)
            {
                int targetId = row.TargetId;
                bool hitIsDecoy = row.IsDecoy;

                // Reset the grouping ids if and only if the row represents a new group.
                if (row.TargetId != currentTargetId || row.ProcessingRunId != currentRunId || row.IsDecoy != currentIsDecoy)
                {
                    currentTargetId = row.TargetId;
                    currentRunId = row.ProcessingRunId;
                    // The group keys are updated before the filters run, so if the first row of a
                    // group is filtered out, the later rows of that group are dropped as well
                    // rather than taking its place.
                    currentIsDecoy = row.IsDecoy;

                    // Skip the minimal hit if the current row is below the specified threshold.
                    if (!(matchingFragmentFilter is null || row.IsDecoy || row.MatchedTheoreticalFragmentsCount >= matchingFragmentFilter(row.ProcessingRunDescription)))
                    {
                        continue;
                    }

                    // Skip the minimal hit if the current target has fewer than the minimum allowed fragments.
                    if (totalFragmentMap[targetId] < _minimumFragmentsPerTarget)
                    {
                        continue;
                    }

                    // A NULL sequence ends the whole enumeration with an exception, not just this
                    // row.
                    string proteoformSequence = row.ProteoformSequence ?? throw new TopDownException("Can't create minimal hit without a sequence.");
                    IModificationIdentifier? nTerminalModification = null;
                    // A terminal modification is created only when its set id is non-empty;
                    // otherwise it stays null, even if the numeric id is set.
                    if (!string.IsNullOrEmpty(row.NTerminalModificationSetId))
                    {
                        nTerminalModification = new ModificationIdentifier(row.NTerminalModificationSetId, row.NTerminalModificationId);
                    }

                    IModificationIdentifier? cTerminalModification = null;
                    if (!string.IsNullOrEmpty(row.CTerminalModificationSetId))
                    {
                        cTerminalModification = new ModificationIdentifier(row.CTerminalModificationSetId, row.CTerminalModificationId);
                    }

                    // A missing search name or file name also aborts the enumeration.
                    if(row.ProcessingRunDescription is null || row.FileName is null)
                    {
                        throw new TopDownException("Can't create minimal hit without a search name and file name.");
                    }

                    // Accession and description fields use the null-forgiving operator, so NULL
                    // columns leave null strings, which the explicit interface members of
                    // MinimalHit later reject with an exception. The decoy score turns the chosen
                    // probability into a larger-is-better value: 1e-12 gives 12, and a probability
                    // of 0 gives positive infinity.
                    MinimalHit result = new(row.ProcessingRunDescription, row.FileName)
                    {
                        ProteoformSequence = proteoformSequence,
                        Modifications = ProteomicsUtility.CreateModificationsFromHash(row.ModificationHash).ToList(),
                        NTerminalModification = nTerminalModification,
                        CTerminalModification = cTerminalModification,
                        EntryAccession = row.EntryAccession!,
                        IsoformAccession = row.IsoformAccession!,
                        IsDecoy = hitIsDecoy,
                        ScoreForDecoy = -Math.Log10(useEmpiricalPScoreForFDR ? row.EmpiricalPScore : row.ProbabilityScore),
                        IsCharacterized = (row.CScore >= _cScoreCharacterizationCutoff),
                        EntryDescription = row.EntryDesc!,
                        StartIndex = row.StartIndex,
                        EndIndex = row.EndIndex,
                        TheoreticalMassMonoisotopic = row.MonoisotopicMass,
                        TheoreticalMassAverage = row.AverageMass,
                        IsoformDescription = row.IsoformDescription!,
                        IsoformSequence = row.IsoformSequence!,
                        TaxonId = row.TaxonId,
                        HitId = row.HitId
                    };

                    int biologicalProteoformId = row.BiologicalProteoformId;

                    // Features are looked up by biological proteoform, so two hits on the same
                    // biological proteoform receive the same feature instances.
                    if (appliedSequenceFeatureMap.ContainsKey(biologicalProteoformId))
                    {
                        foreach (IProteinFeature feature in appliedSequenceFeatureMap[biologicalProteoformId])
                        {
                            // If the feature is an endogenous cleavage, then we are can set the start and end indexes for
                            // the proteoform.
                            if (feature.Type == ProteinFeatureType.Propep)
                            {
                                result.StartIndex = Math.Max(feature.StartIndex, result.StartIndex);
                                result.EndIndex = feature.EndIndex;
                                result.IsEndogenousCleavage = true;
                                result.ProteoformDescription = feature.Description;
                                continue;
                            }

                            // The list is created only when a non-Propep feature exists, so a hit
                            // without one keeps a null collection.
                            result.AppliedSequenceFeatures ??= new List<IProteinFeature>();

                            result.AppliedSequenceFeatures.Add(feature);
                        }
                    }

                    yield return result;
                }
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive; any other search name counts as a regular search.
        /// </summary>
        private bool IsDeltaMSearch(string searchName)
        {
            if (searchName == "Find Unexpected Modifications")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The score types follow a fixed order that the score array in ConvertWrappersToHits must
        /// match: P-score, -LOG P-score, E-value, C-score, percentage of cleavages, empirical
        /// P-score and proteoform level. Default index 0 selects the P-score, and decoy index 1
        /// selects the -LOG P-score, which matches how ScoreForDecoy is computed. The first five
        /// visibility flags are fixed; the last two come from the database checks.
        /// </summary>
        private ScoreInfo GetScoreInfo(bool hasEmpPScore, bool hasProteoformLevel)
        {
            return new ScoreInfo(
                new List<IScoreType>()
                {
                    new ScoreType("P-score", "Cyralix P-score", "cyralix_pScore", "g2", 0.0001, 1e-100, true, ScoreDirection.MinimizeGoodValues),
                    new ScoreType("-LOG P-score", "Cyralix -LOG P-score", "cyralix_negLog_pScore", "g4", 4, 100, false, ScoreDirection.MaximizeGoodValues), //in log base10 coordinates
                    new ScoreType("E-value", "Cyralix E-value", "cyralix_eValue", "g2", 1e-8, 1e-100, true, ScoreDirection.MinimizeGoodValues),
                    new ScoreType("C-score", "Cyralix C-score", "cyralix_cScore", "g4", 0, 40, false, ScoreDirection.MaximizeGoodValues),
                    new ScoreType("% Cleavages", "Percentage of Inter-Residue Cleavages Observed", "cyralix_interResidueCleavages", "p0", 0.05, 0.5, false, ScoreDirection.MaximizeGoodValues),
                    new ScoreType("Empirical P-score", "Empirical P-score", "empirical_pScore", "g2", 0.0001, 1e-100, true, ScoreDirection.MinimizeGoodValues),
                    new ScoreType("Proteoform Level", "Proteoform Level", "proteoform_level", "g0", 5, 1, false, ScoreDirection.MinimizeGoodValues)
                },
                0,
                1,
                new bool[] { true, false, true, true, true, hasEmpPScore, hasProteoformLevel }
            );
        }

        /// <summary>
        /// Resolves each DataFile row to an existing file by trying, in order, the stored path, the
        /// name directly under the output directory, and the name inside a subfolder named after it
        /// without its extension. A row named "run1.raw" whose stored path is gone is looked for as
        /// output/run1.raw and then as output/run1/run1.raw. A row with a name but no existing file
        /// is left out.
        /// </summary>
        private IEnumerable<string> GetDataFilePaths(SQLiteConnection conn)
        {
            var result = new List<string>();
            string sql = $"select f.FilePath as Path, f.Name as Name from DataFile f;";

            foreach (DataFileDto dto in conn.Query<DataFileDto>(sql))
            {
                string? path = dto.Path;
                string? name = dto.Name;

                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    result.Add(path);
                }
                else if (!string.IsNullOrEmpty(name))
                {
                    path = System.IO.Path.Combine(_outputDirectoryInfo.FullName, name);

                    if (File.Exists(path))
                    {
                        result.Add(path);
                    }
                    else
                    {
                        // Assume that the name has an extension and look for the file in a subdirectory named after it.
                        var ext = Path.GetExtension(name);
                        // Path.GetExtension returns an empty string for a name without an
                        // extension, so the subfolder then has the same name as the file.
                        var trimName = name.Substring(0, name.Length - ext.Length);
                        path = Path.Combine(_outputDirectoryInfo.FullName, trimName, name);

                        if (File.Exists(path))
                        {
                            result.Add(path);
                        }
                    }
                }
                else
                {
                    // Reached when the stored path is empty or missing and the name is also empty.
                    throw new TopDownException("Could not find file: " + name + ".");
                }
            }

            return result;
        }

        /// <summary>
        /// Opens the database named resultFileName directly under the input directory, with no
        /// subdirectory search, and buffers all the async results into a list before returning.
        /// </summary>
        public async Task<IEnumerable<IHitExtendedInfo>> ConvertWrappersToHits(string resultFileName, IEnumerable<IMinimalHitWrapper> wrappers)
        {
            var hits = new List<IHitExtendedInfo>();

            SQLiteAsyncConnection conn = new SQLiteAsyncConnection(Path.Combine(_inputDirectoryInfo.FullName, resultFileName), true);
            await foreach (var hit in ConvertWrappersToHits(conn, wrappers))
            {
                hits.Add(hit);
            }

            return hits;
        }

        /// <summary>
        /// Reads the count of hits with a positive empirical P-score as a bool; GetScoreInfo uses
        /// the result as that score's visibility flag.
        /// </summary>
        protected bool HasEmpiricalPScore(SQLiteConnection conn)
        {
            return conn.ExecuteScalar<bool>($"select count(*) from Hit h where h.EmpiricalPScore > 0.0");
        }

        /// <summary>
        /// Queries the ProteoformLevel column of Hit; the result becomes the visibility flag of the
        /// last score type.
        /// </summary>
        protected bool HasProteoformLevel(SQLiteConnection conn)
        {
            return conn.ExecuteScalar<bool>($"select count(*) from Hit h where h.ProteoformLevel > 0.0");
        }

        /// <summary>
        /// Builds full hit details for the given wrappers from one database. Wrappers are keyed by
        /// hit id, so two wrappers with the same id make ToDictionary throw. Each returned hit must
        /// have at least one matched ion row, and its target must have fragment sets, or the
        /// lookups below throw. Hits whose ids are absent from this database produce no output.
        /// </summary>
        protected async IAsyncEnumerable<IHitExtendedInfo> ConvertWrappersToHits(SQLiteAsyncConnection conn, IEnumerable<IMinimalHitWrapper> wrappers)
        {
            Dictionary<int, IMinimalHitWrapper> dict = wrappers.ToDictionary(x => x.HitHash.HitId);

            // Both maps cover the entire database and are fully loaded before any row is read; the
            // loop then only looks entries up.
            Dictionary<int, ICollection<IMatchingIon>> ionMatchMap = await GetIonMatchesByFragmentCoverage(conn);
            Dictionary<int, Tuple<ICollection<int>, ICollection<int>>> scansByTarget = await GetScanNumbersByTarget(conn);

            // Hit ids are written into an IN list, so ids 3, 8 and 15 give "in (3,8,15)". The
            // inner join to Precursor drops any hit without a matching precursor.
            string resultSetsQuery =$@"
select t.Id as TargetId, 
       h.IsDecoy,
       h.ProbabilityScore,
       h.EmpiricalPScore,
       s.Id as ProcessingRunId,
       s.Name as ProcessingRunDescription,
       h.ExpectedValueScore,
       h.CScore,
       h.Id as FragmentCoverageId,
       f.Name as FileName,
       n.Mass as ObservedPrecursorMass,
       n.MassType as ObservedPrecursorMassType,
       h.MatchedTheoreticalFragmentsCount,
       h.ProteoformLevel,
       h.Id as HitId,
       length(p.Sequence) as ProteoformSequenceLength
from Hit h
inner join ChemicalProteoform p on p.Id = h.ChemicalProteoformId
inner join SearchInstance si on si.Id = h.SearchInstanceId
inner join Search s on s.Id = si.SearchId
inner join Target t on t.Id = si.TargetId
inner join DataFile f on f.Id = t.DataFileId
inner join Precursor n on n.Id = h.MatchingPrecursorId
where h.Id in ({string.Join(",", dict.Keys)})
order by t.Id, s.Id, h.IsDecoy, h.ProbabilityScore;";

            IEnumerable<HitExtendedInfoBean> beans = await conn.DeferredQueryAsync<HitExtendedInfoBean>(resultSetsQuery);

            // The rows from the database are returned in proper order for grouping and sorting, and
            // because the ORDER BY clause adds a minimal cost to the query.  If we put that ORDER BY
            // outside of the query for maximum flexibility, then we would have to do the grouping on
            // the in-memory set of hits instead.  It seems more cost advantageous to pull back more
            // data in sorted order from the database than to pull back less flexible data and then
            // sort it ourselves.
            foreach (HitExtendedInfoBean bean in beans)
            {
                // Every returned row comes from the IN list, so its id is a key of dict.
                IMinimalHitWrapper decoyWrapper = dict[bean.HitId];
                Tuple<ICollection<int>, ICollection<int>> scans = scansByTarget[bean.TargetId];
                ICollection<IMatchingIon> matches = ionMatchMap[bean.HitId];

                // Fragment coverage is the share of inter-residue cleavage sites observed. A
                // 101-residue proteoform has 100 sites, so 25 distinct cleavage site indexes give
                // 0.25. Ions at the same site with different types or charges count only once.
                double fragmentCoverage = matches.Select(x => x.CleavageSiteIndex).Distinct().Count() / (double)(bean.ProteoformSequenceLength - 1);

                // The order must match the score types from GetScoreInfo. The -LOG value here
                // always comes from the probability score, even when ScoreForDecoy used the
                // empirical P-score.
                double[] scores = new double[]
                {
                    bean.ProbabilityScore, 
                    -Math.Log10(bean.ProbabilityScore),
                    bean.ExpectedValueScore, 
                    bean.CScore, 
                    fragmentCoverage, 
                    bean.EmpiricalPScore, 
                    bean.ProteoformLevel
                };

                // The hash and the qualitative confidences are taken from the wrapper unchanged;
                // only the scores and spectral details are newly read.
                yield return new HitExtendedInfo(decoyWrapper.HitHash, decoyWrapper.QualitativeConfidences, scores)
                {
                    PrecursorScanNumbers = scans.Item1,
                    FragmentScanNumbers = scans.Item2,
                    MatchingFragmentIons = matches,
                    ObservedPrecursorMass = bean.ObservedPrecursorMass,
                    ObservedPrecursorMassType = bean.ObservedPrecursorMassType
                };
            }
        }

        /// <summary>
        /// Loads every matched ion in the database, keyed by hit id. Each row joins a matched
        /// theoretical fragment to an observed fragment and one of its charge states, so one
        /// theoretical fragment can yield several ions. A hit gets a list as soon as any row
        /// carries its id, even when no ion is added for it.
        /// </summary>
        private async Task<Dictionary<int, ICollection<IMatchingIon>>> GetIonMatchesByFragmentCoverage(SQLiteAsyncConnection conn)
        {
            Dictionary<int, ICollection<IMatchingIon>> result = new Dictionary<int, ICollection<IMatchingIon>>();
            // Both m/z values turn a neutral mass into the m/z of a positive ion by dividing by
            // the charge and adding the proton mass 1.007276466; a mass of 10000 at charge 10
            // gives 1001.007276466.
            string sql = $@"
select h.Id as Id,
  f.IonTypeId as IonTypeId, 
  n.Mass / cs.Charge + 1.007276466 as ObservedMz, 
  f.TheoreticalMass / cs.Charge + 1.007276466 as TheoreticalMz, 
  cs.Charge as Charge,
  f.IonNumber as IonNumber,
  f.CleavageSiteIndex as CleavageSiteIndex,
  o.IsDeltaM as IsDeltaM,
  cs.AppliedPpmShift as AppliedPpmShift
from Hit h
inner join MatchedTheoreticalFragment f on f.HitId = h.Id
inner join MatchedObservedFragment o on o.MatchedTheoreticalFragmentId = f.Id
inner join Fragment n on n.Id = o.MatchingFragmentId
inner join FragmentChargeState cs on cs.FragmentId = n.Id;";
            foreach (HitMatchingIonDto dto in await conn.QueryAsync<HitMatchingIonDto>(sql))
            {
                int id = dto.Id;

                if (!result.ContainsKey(id))
                {
                    result.Add(id, new List<IMatchingIon>());
                }

                // Rows with a null ion type are skipped, but they still leave the hit's list in
                // the dictionary.
                if (dto.IonTypeId is not null)
                {
                    result[id]
                        .Add(
                            new MatchingIon(
                                dto.IonTypeId, 
                                dto.ObservedMz,
                                dto.TheoreticalMz,
                                dto.Charge,
                                dto.IonNumber, 
                                dto.CleavageSiteIndex, 
                                dto.IsDeltaM,
                                dto.AppliedPpmShift));
                }
            }

            return result;
        }

        /// <summary>
        /// Gets a map that lets us determine the set of precursor scans that were fragmented in a given target.
        /// </summary>
        private async Task<Dictionary<int, Tuple<ICollection<int>, ICollection<int>>>> GetScanNumbersByTarget(SQLiteAsyncConnection conn)
        {
            // Key: Target Id
            // Value: List of precursor scan numbers for the given target.
            Dictionary<int, Tuple<ICollection<int>, ICollection<int>>> result = new();
            string sql = $@"
select t.Id as TargetId, 
    t.PrecursorScanNumbers as PrecursorScanNumbers, 
    s.ScanNumbers as ScanNumbers
from Target t
inner join FragmentSet s on s.TargetId = t.Id
order by t.Id;";

            // The hash sets remove duplicates, which matters because the join repeats a target's
            // precursor scan list on every one of its fragment-set rows.
            HashSet<int> precursorScans = new();
            HashSet<int> fragmentScans = new();
            int currentTarget = -1;

            foreach (TargetFragmentSetDto dto in await conn.QueryAsync<TargetFragmentSetDto>(sql))
            {
                int targetId = dto.TargetId;

                if (currentTarget != targetId)
                {
                    // Skips the flush on the first row, when currentTarget still holds the -1
                    // sentinel.
                    if (currentTarget > 0)
                    {
                        // The sets are copied into new lists because they are cleared and reused
                        // for the next target.
                        result.Add(currentTarget, new  Tuple<ICollection<int>, ICollection<int>>(new List<int>(precursorScans), new List<int>(fragmentScans)));
                    }

                    precursorScans.Clear();
                    fragmentScans.Clear();
                    currentTarget = targetId;
                }

                if (dto.PrecursorScanNumbers is not null)
                {
                    // Scan numbers are stored as comma-separated text: "101,105,109" yields 101,
                    // 105 and 109, and a non-numeric element makes Convert.ToInt32 throw.
                    string csv = Utility.GetSafeString(dto.PrecursorScanNumbers)!;

                    if(!string.IsNullOrEmpty(csv))
                    {
                        precursorScans.AddRange(csv.Split(',').Select(x => Convert.ToInt32(x)));
                    }
                }

                if (dto.ScanNumbers is not null)
                {
                    string csv = Utility.GetSafeString(dto.ScanNumbers)!;
                    if (!string.IsNullOrEmpty(csv))
                    {
                        fragmentScans.AddRange(csv.Split(',').Select(x => Convert.ToInt32(x)));
                    }
                }
            }

            // The last target has no following row to trigger its flush, so it is added after the
            // loop.
            result.Add(currentTarget, new Tuple<ICollection<int>, ICollection<int>>(new List<int>(precursorScans), new List<int>(fragmentScans)));

            return result;
        }

        /// <summary>
        /// Strips the leading "*" from the pattern and tests for ".pufdb" anywhere in the name with
        /// an ordinal, case-sensitive comparison, so "a.pufdb" matches and "A.PUFDB" does not.
        /// </summary>
        public bool CanHandleResultFile(string resultFileName)
        {
            return resultFileName.Contains(FileSearchPattern.Substring(1));
        }

        #region Data Transfer Objects

        /// <summary>
        /// sqlite-net fills these DTO properties by matching the column aliases in the queries
        /// above, so renaming a property means renaming its alias as well.
        /// </summary>
        private class EntryDto
        {
            public string? AccessionNumber { get; set; }
        }

        private class FragmentCoverageIdDto
        {
            public int TargetId { get; set; }

            public int TotalFragments { get; set; }
        }

        private class ProteinFeatureDto
        {
            public int BiologicalProteoformId { get; set; }

            public int StartIndex { get; set; }

            public int EndIndex { get; set; }

            public int TypeId { get; set; }

            public string? OriginalType { get; set; }

            public string? Description { get; set; }

            public string? ReplacementSequence { get; set; }
        }

        /// <summary>
        /// Compact per-hit record that stores only ids from the proteoform load state plus scoring
        /// and file details, so that many hits can be merged across files without holding full
        /// proteoform objects.
        /// </summary>
        private record HitHash(
            double ScoreForDecoy, 
            int ChemicalProteoformId, 
            int BiologicalProteoformId, 
            int IsoformId, 
            int EntryId, 
            bool IsCharacterized, 
            string DataFileName, 
            string ResultFileName,
            int HitId)
            : IHitHash
        {
            public static IHitHash CreateFromProteoformLoadState(ProteoformLoadState state, double scoreForDecoy, bool isCharacterized, string dataFileName, string resultFileName, int hitId)
            {
                return new HitHash(
                    scoreForDecoy, 
                    state.ChemicalProteoformId, 
                    state.BiologicalProteoformId, 
                    state.IsoformId, 
                    state.EntryId, 
                    isCharacterized, 
                    dataFileName, 
                    resultFileName, 
                    hitId);
            }
        }

        private class DataFileDto
        {
            public string? Path { get; set; }

            public string? Name { get; set; }
        }

        /// <summary>
        /// One row of the GetMinimalHits query, filled by alias; the nullable strings correspond to
        /// columns that may be NULL.
        /// </summary>
        internal class MinimalHitBean
        {
            // Target metadata
            public int TargetId { get; set; }

            // Proteoform Metadata
            public string? ProteoformSequence { get; set; }

            public string? ModificationHash { get; set; }

            public string? NTerminalModificationSetId { get; set; }
            
            /// <summary>
            /// Used only when NTerminalModificationSetId is non-empty; the same rule holds for the
            /// C-terminal pair.
            /// </summary>
            public int NTerminalModificationId { get; set; }

            public string? CTerminalModificationSetId { get; set; }
            
            public int CTerminalModificationId { get; set; }

            public string? IsoformAccession { get; set; }

            public string? EntryAccession { get; set; }

            public bool IsDecoy { get; set; }

            // Target Hit metadata
            public double ProbabilityScore { get; set; }

            public double EmpiricalPScore { get; set; }

            public int ProcessingRunId { get; set; }

            public string? ProcessingRunDescription { get; set; }

            public string? EntryDesc { get; set; }

            public int StartIndex { get; set; }

            public int EndIndex { get; set; }


            public double CScore { get; set; }

            public double MonoisotopicMass { get; set; }

            public double AverageMass { get; set; }

            public int BiologicalProteoformId { get; set; }

            public int FragmentCoverageId { get; set; }

            public string? FileName { get; set; }

            public string? IsoformDescription { get; set; }

            public string? IsoformSequence { get; set; }

            public int TaxonId { get; set; }

            public int MatchedTheoreticalFragmentsCount { get; set; }

            public int HitId { get; set; }
        }

        /// <summary>
        /// Presents one query row through several proteoform, isoform and entry interfaces at once.
        /// The navigation properties return this same object, so BiologicalProteoform, Isoform,
        /// ChemicalProteoform and ProteinEntry are all views of a single instance.
        /// </summary>
        internal class MinimalHit : IResultChemicalProteoform, IChemicalProteoform, IDualMass, IBiologicalProteoform, IProteinIsoformSummary, IProteinEntrySummary
        {
            public MinimalHit(string searchName, string dataFileName)
            {
                SearchName = searchName;
                DataFileName = dataFileName;
            }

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

            public int StartIndex { get; set; }

            public int EndIndex { get; set; }

            public bool IsEndogenousCleavage { get; set; }

            public string? ProteoformDescription { get; set; }

            public ICollection<IProteinFeature>? AppliedSequenceFeatures { get; set; }


            public double ScoreForDecoy { get; set; }

            public bool IsCharacterized { get; set; }

            public string DataFileName { get; }

            /// <summary>
            /// Explicit interface members separate the Sequence, Description and AccessionNumber
            /// meanings of each interface; the isoform and entry members throw TopDownException
            /// rather than return null.
            /// </summary>
            string IChemicalProteoform.Sequence => ProteoformSequence ?? string.Empty;

            public IBiologicalProteoform BiologicalProteoform => this;

            public IModificationIdentifier? NTerminalModification { get; set; }
            
            public IModificationIdentifier? CTerminalModification { get; set; }

            public ICollection<IIndexedModificationIdentifier> Modifications { get; set; }

            /// <summary>
            /// Any mass type other than monoisotopic returns the average mass.
            /// </summary>
            public double GetMass(MassType massType)
            {
                return massType == MassType.Monoisotopic ? TheoreticalMassMonoisotopic : TheoreticalMassAverage;
            }

            public IProteinIsoformSummary Isoform => this;

            public IChemicalProteoform ChemicalProteoform => this;

            string IBiologicalProteoform.Description => ProteoformDescription ?? string.Empty;

            string IProteinIsoformSummary.Description => IsoformDescription ?? string.Empty;

            string IProteinIsoformSummary.AccessionNumber => IsoformAccession ?? throw new TopDownException("Minimal Hit missing isoform accession.");

            string IProteinIsoformSummary.Sequence => IsoformSequence ?? throw new TopDownException("Minimal Hit missing isoform sequence."); 

            public IProteinEntrySummary ProteinEntry => this;

            string IProteinEntrySummary.Description => EntryDescription ?? throw new TopDownException("Minimal Hit missing entry description.");

            string IProteinEntrySummary.AccessionNumber => EntryAccession ?? throw new TopDownException("Minimal Hit missing entry accession.");

            public int? TaxonId { get; set; }
        }

        /// <summary>
        /// One row of the query in ConvertWrappersToHits; only the columns named here are mapped.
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
        /// Holds the score type list together with indexes into it; both indexes must be valid
        /// positions, and the visibility flags line up one-to-one with the score types.
        /// </summary>
        private class ScoreInfo
        {
            public ScoreInfo(IList<IScoreType> scoreTypes, int defaultScoreIndex, int decoyScoreIndex, IList<bool> scoreVisibilityFlags)
            {
                ScoreTypes = scoreTypes;
                DefaultScoreIndex = defaultScoreIndex;
                DecoyScoreIndex = decoyScoreIndex;
                ScoreVisibilityFlags = scoreVisibilityFlags;
            }

            public IList<IScoreType> ScoreTypes { get; }

            public int DefaultScoreIndex { get; }

            public int DecoyScoreIndex { get; }

            public IList<bool> ScoreVisibilityFlags { get; }
        }

        /// <summary>
        /// Carries the MinimalHit as Proteoform so that GetResultSets can load its stored state
        /// before building the compact HitHash.
        /// </summary>
        protected record SearchNameHitHashPair(string SearchName, bool IsDecoy, double ScoreForDecoy, bool IsCharacterized, string DataFileName, string ResultFileName, int HitId, IResultChemicalProteoform Proteoform);

        /// <summary>
        /// AppliedPpmShift is nullable because that column may be NULL; rows whose IonTypeId is
        /// null produce no ion.
        /// </summary>
        private class HitMatchingIonDto
        {
            public int Id { get; set; }

            public string? IonTypeId { get; set; }

            public double ObservedMz { get; set; }

            public double TheoreticalMz { get; set; }

            public int Charge { get; set; }

            public int IonNumber { get; set; }

            public int CleavageSiteIndex { get; set; }

            public bool IsDeltaM { get; set; }

            public double? AppliedPpmShift { get; set; }
        }

        /// <summary>
        /// One row per fragment set; both scan strings hold comma-separated numbers or NULL.
        /// </summary>
        private class TargetFragmentSetDto
        {
            public int TargetId { get; set; }

            public string? PrecursorScanNumbers { get; set; }

            public string? ScanNumbers { get; set; }
        }

        #endregion
    }
}
