/*
 * Finds every .pds file under the input directory, opens each as a SQLite repository and reads
 * them in parallel, either to gather distinct entry accession numbers or to build result sets. For
 * result sets, each file's hits are read by streaming one ordered hit query and joining it in
 * memory with lookup maps loaded beforehand: ion matches, scan numbers, level-2 mapping counts and
 * applied sequence features. Hits are grouped by processing-run description, and sets with the
 * same name from different files are merged under a lock. Search parameters are read from the
 * first file only, and progress is raised as a share of 30 out of 100.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TopDown.Database.SQLite;
using TopDown.Interfaces;
using TopDown.Proteomics;
using TopDown.ResultReport;
using TopDown.Results;
using TopDown.Tools;

namespace TopDown.Database.ProteomicsDataSet
{
    public class PdsResultSetGenerator : IResultSetGenerator, INotifyProgressUpdated
    {
        /// <summary>
        /// Root searched recursively for *.pds files by both public methods.
        /// </summary>
        private readonly DirectoryInfo _inputDirectoryInfo;
        /// <summary>
        /// Used only by GetDataFilePaths as the fallback folder for data files whose stored path
        /// does not exist.
        /// </summary>
        private readonly DirectoryInfo _outputDirectoryInfo;
        /// <summary>
        /// Controls the degree of parallelism for the per-file loops in both public methods.
        /// </summary>
        private readonly ParallelOptions _po;

        public PdsResultSetGenerator(DirectoryInfo inputDirectoryInfo, DirectoryInfo outputDirectoryInfo, ParallelOptions po)
        {
            _inputDirectoryInfo = inputDirectoryInfo;
            _outputDirectoryInfo = outputDirectoryInfo;
            _po = po;
        }

        /// <summary>
        /// Collects accession numbers across all files; the ConcurrentDictionary acts as a
        /// thread-safe set, so TryAdd silently drops duplicates seen in several files. With no
        /// files, the result is empty.
        /// </summary>
        public IEnumerable<string> GetAllEntryAccessions()
        {
            var sql = "select e.AccessionNumber from Entry e;";
            var fileInfos = _inputDirectoryInfo.GetFiles("*.pds", SearchOption.AllDirectories);
            var accessions = new ConcurrentDictionary<string,object>();

            Parallel.ForEach(fileInfos, _po, fileInfo =>
            {
                Console.WriteLine("Process file: {0}", fileInfo.Name);

                // Each parallel iteration opens and disposes its own repository, so no connection
                // is shared between threads.
                using (var repo = SQLiteRepositoryFactory.Open(fileInfo.FullName).GetDataRepository(true))
                {
                    foreach (var row in repo.RunRawSQL(sql))
                    {
                        accessions.TryAdd(row[0].GetSafeString(), null);
                    }
                }
            });

            return accessions.Keys;
        }

        /// <summary>
        /// Merges result sets from every file by name and returns them with the set of referenced
        /// data file paths.
        /// </summary>
        public IResultSetGeneratorOutput Generate(IAccessionMapper mapper)
        {
            var filePaths = new ConcurrentBag<string>();
            var resultSets = new ConcurrentDictionary<string,IResultSet>();
            // A one-element array lets the lambda pass the counter by ref to
            // Interlocked.Increment.
            var progress = new int[1];
            
            var fileInfos = _inputDirectoryInfo.GetFiles("*.pds", SearchOption.AllDirectories);
            // Parameters come from the first file found only and are applied to result sets from
            // all files; with no .pds files, First throws InvalidOperationException.
            var factory = SQLiteRepositoryFactory.Open(fileInfos.First().FullName);
            var parameters = GetParameters(factory).ToList();

            Parallel.ForEach(fileInfos, _po, fileInfo =>
            {
                Console.WriteLine("Process file: {0}", fileInfo.Name);

                var pdsFactory = SQLiteRepositoryFactory.Open(fileInfo.FullName);
                
                foreach (var path in GetDataFilePaths(pdsFactory))
                {
                    if (!filePaths.Contains(path))
                    {
                        filePaths.Add(path);
                    }
                }

                // The lock covers one result set at a time, since the existence check, the insert
                // and the List AddRange on merged hits must not interleave between threads.
                foreach (var resultSet in GetResultSets(pdsFactory))
                lock (resultSets)
                {
                    if (!resultSets.ContainsKey(resultSet.Name))
                    {
                        foreach (var parameter in parameters)
                        {
                            // A parameter whose search name is null or empty is attached only to
                            // the first result set inserted overall, because Count is zero only
                            // then.
                            if (parameter.SearchName == resultSet.Name
                                || (resultSets.Count == 0 && string.IsNullOrEmpty(parameter.SearchName)))
                            {
                                resultSet.Parameters.Add(parameter);
                            }
                        }

                        resultSets.TryAdd(resultSet.Name, resultSet);
                    }
                    else
                    {
                        // A set seen in an earlier file keeps its own parameters and gains this
                        // file's hits; the incoming set's Parameters is the empty list created in
                        // GetResultSets.
                        var set = resultSets[resultSet.Name];
                        set.Hits.AddRange(resultSet.Hits);
                        set.Parameters?.AddRange(resultSet.Parameters);
                    }
                }

                Interlocked.Increment(ref progress[0]);

                // Files finished so far are scaled into 0–30 of 100; for example, 5 of 10 files
                // gives 5 * 30.0 / 10 = 15.
                ProgressUpdated?.Invoke(
                    this,
                    new ProgressUpdatedEventArgs((int)(progress[0] * 30.0 / fileInfos.Length), 100));
            });

            return new ResultSetGeneratorOutput
            {
                ResultSets = resultSets.Values,
                DataFilePaths = filePaths
            };
        }

        /// <summary>
        /// Resolves each DataFile row to an existing path by trying, in order, the stored FilePath,
        /// then Name directly under the output directory, then Name inside a folder named after it
        /// without its extension. A row whose candidates all fail to exist is skipped; an exception
        /// is thrown only when the stored path is unusable and Name is null or empty.
        /// </summary>
        private IEnumerable<string> GetDataFilePaths(IRepositoryFactory factory)
        {
            var filePaths = new List<string>();

            using (var repo = factory.GetDataRepository(true))
            {
                var sql = "select f.FilePath, f.Name from DataFile f;";

                foreach (var row in repo.RunRawSQL(sql))
                {
                    var filePath = row[0] as string;
                    var fileName = row[1] as string;

                    if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                    {
                        filePaths.Add(filePath);
                    }
                    else if (!string.IsNullOrEmpty(fileName))
                    {
                        filePath = Path.Combine(_outputDirectoryInfo.FullName, fileName);

                        if (File.Exists(filePath))
                        {
                            filePaths.Add(filePath);
                        }
                        else
                        {
                            var extension = Path.GetExtension(fileName);
                            // For example, "run1.raw" gives the extension ".raw" and the folder
                            // name "run1", so the candidate path is output/run1/run1.raw.
                            var folderName = fileName.Substring(0, fileName.Length - extension.Length);

                            filePath = Path.Combine(_outputDirectoryInfo.FullName, folderName, fileName);

                            if (File.Exists(filePath))
                            {
                                filePaths.Add(filePath);
                            }
                        }
                    }
                    else
                    {
                        throw new Exception(String.Format("Could not find file: {0}.", fileName));
                    }
                }
            }

            return filePaths;
        }
        
        /// <summary>
        /// The query maps a parameter set named 'Search' to a null group and a run described as
        /// 'Crawler' to a null search name; Generate treats such empty search names as belonging to
        /// the first result set.
        /// </summary>
        private IEnumerable<IResultParameter> GetParameters(IRepositoryFactory factory)
        {
            var sql = @"
select case when s.Name != 'Search' then s.Name else null end as 'GroupName',
       case when r.Description != 'Crawler' then r.Description else null end as 'SearchName',
       p.ParameterKey as 'Name',
       p.Value
from ParameterSet s
inner join ProcessingRun r on r.Id = s.ProcessingRunId
inner join Parameters p on p.ParameterSetId = s.Id";
            var parameters = new List<IResultParameter>();

            using (var repo = factory.GetDataRepository(true))
            {
                foreach (var row in repo.RunRawSQL(sql))
                {
                    parameters.Add(new ResultParameter(
                        row[0].GetSafeString(),
                        row[1].GetSafeString(),
                        row[2].GetSafeString(),
                        row[3].GetSafeString()));
                }
            }

            return parameters;
        }

        /// <summary>
        /// Groups this file's hits by SearchName, which holds the processing-run description, and
        /// builds one result set per distinct name with an empty parameter list for Generate to
        /// fill. A file with no qualifying hits yields no sets.
        /// </summary>
        private IEnumerable<IResultSet> GetResultSets(IRepositoryFactory factory)
        {
            var searchMap = new Dictionary<string, List<IMinimalHit>>();

            foreach (var hit in GetMinimalHits(factory))
            {
                if (!searchMap.ContainsKey(hit.SearchName))
                {
                    searchMap.Add(hit.SearchName, new List<IMinimalHit>());
                }

                searchMap[hit.SearchName].Add(hit);
            }

            return searchMap.Keys
                .Select(searchName => new Reporting.ResultSet(searchName, true, new List<Reporting.IHitHash>(), new List<Reporting.IHitHash>(), false, GetScoreTypes(), 0, 1, new[] {true, false, true, true})
                {
                    Hits = searchMap[searchName].ToList(),
                    Parameters = new List<IResultParameter>()
                })
                .ToList();
        }

        /// <summary>
        /// The order of these four types matches the order of the scores array built in
        /// GetHitsFromQuery: P-score, its negative base-10 log, E-value, then C-score.
        /// </summary>
        private IScoreType[] GetScoreTypes()
        {
            return new IScoreType[]
            {
                new ScoreType(
                    "P-score", 
                    "Cyralix P-score", 
                    "cyralix_pScore", 
                    "g2", 
                    0.0001,
                    1.0e-100,
                    true,
                    ScoreDirection.LowerIsBetter),
                new ScoreType(
                    "-LOG P-score",
                    "Cyralix -LOG P-score",
                    "cyralix_negLog_pScore",
                    "g4",
                    4,
                    100,
                    false,
                    ScoreDirection.HigherIsBetter),
                new ScoreType(
                    "E-value",
                    "Cyralix E-value",
                    "cyralix_eValue",
                    "g2",
                    1e-8,
                    1e-100,
                    true,
                    ScoreDirection.LowerIsBetter),
                new ScoreType(
                    "C-score",
                    "Cyralix C-score",
                    "cyralix_cScore",
                    "g4",
                    0,
                    40,
                    false,
                    ScoreDirection.HigherIsBetter)
            };
        }

        /// <summary>
        /// As an iterator, this body runs only when enumeration starts; the four lookup maps are
        /// then loaded in full, each with its own repository, before the hit query streams, and the
        /// repository stays open until enumeration ends. The ORDER BY on target, run, decoy flag
        /// and ascending ProbabilityScore is what GetHitsFromQuery relies on to take one row per
        /// group. The column positions of the SELECT are read by index there, so reordering them
        /// changes which values each property gets.
        /// </summary>
        private IEnumerable<PdsMinimalHit> GetMinimalHits(IRepositoryFactory factory)
        {
            var sql = 
    @"
select c.TargetId, 
       p.Sequence as ProteoformSequence,
       p.ModificationHash,
       p.NTerminalModificationSetId, 
       p.NTerminalModificationId,
       p.CTerminalModificationSetId, 
       p.CTerminalModificationId,
       i.AccessionNumber AS IsoformAccession, 
       e.AccessionNumber AS EntryAccession,
       c.IsDecoy,
       h.ProbabilityScore,
       run.Id as ProcessingRunId,
       run.Description as ProcessingRunDescription,
       x.rtStart,
       x.rtEnd,
       x.rtMean,
       e.Description as EntryDesc,
       h.ExpectedValueScore,
       bio.StartIndex,
       bio.EndIndex,
       h.CScore,
       p.MonoisotopicMass,
       p.AverageMass,
       bio.Id as BiologicalProteoformId,
       c.Id as FragmentCoverageId,
       x.FileName,
       e.UniProtId,
       i.Description as IsoformDescription,
       i.Sequence as IsoformSequence,
       n.Mass as ObservedPrecursorMass,
       e.TaxonId
from Hit h
inner join FragmentCoverage c on c.Id = h.FragmentCoverageId
left join NeutralMass n on n.Id = c.MatchingPrecursorId
inner join ProcessingRun run on run.Id = c.ProcessingRunId
inner join ChemicalProteoform p on p.Id = h.ChemicalProteoformId
inner join BiologicalProteoform bio on bio.ChemicalProteoformId = p.Id
inner join Isoform i on i.Id = bio.IsoformId
inner join Entry e on e.Id = i.EntryId
inner join 
(
	select xt.Id, 
           min(head.ScanIndex) as rtStart, 
           max(head.ScanIndex) as rtEnd, 
           avg(head.ScanIndex) as rtMean, 
           f.Name as fileName
  from Target xt
  inner join TargetObservedChargeStateMapping map on map.TargetId = xt.Id
  inner join Spectrum s on s.Id = map.SpectrumId
  inner join ScanHeaderToSpectrum ss on ss.SpectrumId = s.Id
  inner join ScanHeader head on head.Id = ss.ScanHeaderId
  inner join DataFile f on f.Id = head.DataFileId
  group by xt.Id
) x on x.Id = c.TargetId
order by c.TargetId, run.Id, c.IsDecoy, h.ProbabilityScore;";
            var fragmentMap = GetIonMatchesByFragmentCoverage(factory);
            var scanNumberMap = GetScanNumbersByTarget(factory);
            var totalFragmentMap = GetTotalIonsByTarget(factory);
            var appliedSequenceFeatureMap = GetAppliedSequenceFeatures(factory);

            using (var repo = factory.GetDataRepository(true))
            {
                foreach (var hit in GetHitsFromQuery(
                    repo.RunRawSQL(sql), fragmentMap, scanNumberMap, totalFragmentMap, appliedSequenceFeatureMap))
                {
                    yield return hit;
                }
            }
        }

        /// <summary>
        /// Emits at most one hit per consecutive run of rows sharing target, run and decoy flag,
        /// using the group's first row; given the query's ordering, this is the row with the lowest
        /// ProbabilityScore. Rows later in a group are ignored, so an unsorted input would produce
        /// extra hits.
        /// </summary>
        private IEnumerable<PdsMinimalHit> GetHitsFromQuery(
            IEnumerable<IList<object>> rows,
            Dictionary<int, ICollection<IMatchingIon>> fragmentMap,
            Dictionary<int, Tuple<ICollection<int>, ICollection<int>>> scanNumberMap,
            Dictionary<int,int> totalFragmentMap,
            Dictionary<int, ICollection<IProteinFeature>> appliedSequenceFeatureMap )
        {
            var currentTargetId = -1;
            var currentRunId = -1;
            var currentIsDecoy = false;

            foreach (var row in rows)
            {
                var targetId = row[0].GetSafe(0);
                var runId = row[11].GetSafe(0);
                var isDecoy = row[9].GetSafe(false);

                if (targetId != currentTargetId ||
                    runId != currentRunId ||
                    isDecoy != currentIsDecoy)
                {
                    currentTargetId = targetId;
                    currentRunId = runId;
                    currentIsDecoy = isDecoy;

                    var fragmentCoverageId = row[24].GetSafe(0);
                    // The hit query's subquery requires the same target-to-scan-header joins as
                    // GetScanNumbersByTarget, so a target reaching this line has an entry in that
                    // map.
                    var scanNumbers = scanNumberMap[targetId];

                    // Only targets with at least 20 level-2 neutral-mass mappings yield a hit. A
                    // target missing from totalFragmentMap is skipped.
                    if (totalFragmentMap.ContainsKey(targetId) && totalFragmentMap[targetId] >= 20)
                    {
                        // For example, a ProbabilityScore of 1e-5 gives a second score of 5; a
                        // null score read as 0.0 gives positive infinity.
                        var scores = new double[]
                        {
                            row[10].GetSafe(0.0),
                            -Math.Log10(row[10].GetSafe(0.0)),
                            row[17].GetSafe(0.0),
                            row[20].GetSafe(0.0)
                        };

                        var hit = new PdsMinimalHit
                        {
                            Sequence = row[1] as string,
                            ModificationHashCode = row[2] as string,
                            NTerminalModificationSetId = row[3] as string,
                            NTerminalModificationId = row[4].GetSafeNullable<int>(),
                            CTerminalModificationSetId = row[5] as string,
                            CTerminalModificationId = row[6].GetSafeNullable<int>(),
                            Accession = row[7].ToString(),
                            IsDecoy = isDecoy,
                            ScoreForDecoy = -Math.Log10(row[10].GetSafe(0.0)),
                            SearchName = row[12].ToString(),
                            PrecursorScanNumbers = scanNumbers.Item1,
                            FragmentScanNumbers = scanNumbers.Item2,
                            EntryDescription = row[16] as string,
                            StartIndex = row[18].GetSafe(0),
                            EndIndex = row[19].GetSafe(0),
                            TheoreticalMassMonoisotopic = row[21].GetSafe(0.0),
                            TheoreticalMassAverage = row[22].GetSafe(0.0),
                            DataFileName = row[25] as string,
                            UniProtId = row[26] as string,
                            IsoformDescription = row[27] as string,
                            IsoformSequence = row[28] as string,
                            ObservedPrecursorMass = row[29].GetSafeNullable<double>(),
                            Scores = scores,
                            MatchingFragmentIons = fragmentMap[fragmentCoverageId],
                            TaxonId = row[30].GetSafe(0)
                        };

                        var biologicalProteoformId = row[23].GetSafe(0);

                        if (appliedSequenceFeatureMap.ContainsKey(biologicalProteoformId))
                        {
                            foreach (var feature in appliedSequenceFeatureMap[biologicalProteoformId])
                            {
                                if (feature.Type == Proteomics.ProteinFeatureType.EndogenousCleavage)
                                {
                                    // An endogenous cleavage narrows the hit: with a start index
                                    // of 1 and a feature spanning 5 to 80, the hit becomes 5 to
                                    // 80. When several cleavage features apply, the last one sets
                                    // the end index and description.
                                    hit.StartIndex = Math.Max(feature.StartIndex, hit.StartIndex);
                                    hit.EndIndex = feature.EndIndex;
                                    hit.IsEndogenousCleavage = true;
                                    hit.ProteoformDescription = feature.Description;
                                }
                                else
                                {
                                    if (hit.AppliedSequenceFeatures == null)
                                    {
                                        hit.AppliedSequenceFeatures = new List<IProteinFeature>();
                                    }

                                    hit.AppliedSequenceFeatures.Add(feature);
                                }
                            }
                        }

                        yield return hit;
                    }
                }
            }
        }
        
        /// <summary>
        /// Groups every observed ion match by fragment coverage id. Each mass is turned into m/z by
        /// dividing by the charge and adding 1.007276466; for example, a mass of 1000 at charge 2
        /// gives 501.007276466. A coverage with no ion-match rows gets no key.
        /// </summary>
        private Dictionary<int, ICollection<IMatchingIon>> GetIonMatchesByFragmentCoverage(IRepositoryFactory factory)
        {
            var fragmentMap = new Dictionary<int, ICollection<IMatchingIon>>();

            using (var repo = factory.GetDataRepository(true))
            {
                var sql = @"
select c.Id,
  f.IonTypeId, 
  n.Mass / cs.Charge + 1.007276466 as ObservedMz, 
  f.TheoreticalMass / cs.Charge + 1.007276466 as TheoreticalMz, 
  cs.Charge,
  f.IonNumber,
  f.CleavageSiteIndex
from FragmentCoverage c
inner join MatchingTheoreticalFragment f on f.FragmentCoverageId = c.Id
inner join ObservedIonMatch o on o.MatchingTheoreticalFragmentId = f.Id
inner join NeutralMass n on n.Id = o.MatchingFragmentId
inner join ChargeStateObservation cs on cs.NeutralMassId = n.Id;";

                foreach (var row in repo.RunRawSQL(sql))
                {
                    var fragmentCoverageId = row[0].GetSafe(0);

                    if (!fragmentMap.ContainsKey(fragmentCoverageId))
                    {
                        fragmentMap.Add(fragmentCoverageId, new List<IMatchingIon>());
                    }

                    fragmentMap[fragmentCoverageId].Add(new Reporting.MatchingIon(
                        row[1] as string,
                        row[2].GetSafe(0.0),
                        row[3].GetSafe(0.0),
                        row[4].GetSafe(0),
                        row[5].GetSafe(0),
                        row[6].GetSafe(0),
                        false,
                        null));
                }
            }

            return fragmentMap;
        }

        /// <summary>
        /// Splits each target's distinct scan indexes into level-1 scans, the first list, and all
        /// other levels, the second list. It relies on rows arriving ordered by target id and
        /// flushes a target's lists when the id changes.
        /// </summary>
        private Dictionary<int, Tuple<ICollection<int>, ICollection<int>>> GetScanNumbersByTarget(IRepositoryFactory factory)
        {
            var scans = new Dictionary<int, Tuple<ICollection<int>, ICollection<int>>>();

            using (var repo = factory.GetDataRepository(true))
            {
                var sql = @"
select distinct t.Id as TargetId,
  h.Level,
  h.ScanIndex
from Target t
inner join TargetObservedChargeStateMapping map on map.TargetId = t.Id
inner join Spectrum s on s.Id = map.SpectrumId
inner join ScanHeaderToSpectrum ss on ss.SpectrumId = s.Id
inner join ScanHeader h on h.Id = ss.ScanHeaderId
order by t.Id;";
                var precursors = new List<int>(10);
                var products = new List<int>(10);
                var currentTargetId = -1;

                foreach (var row in repo.RunRawSQL(sql))
                {
                    var targetId = row[0].GetSafe(0);

                    if (currentTargetId != targetId)
                    {
                        // The -1 sentinel for "no target yet" keeps the first change of id from
                        // flushing empty lists.
                        if (currentTargetId > 0)
                        {
                            // Copies are stored because the two working lists are cleared and
                            // reused for the next target.
                            scans.Add(
                                currentTargetId, 
                                new Tuple<ICollection<int>, ICollection<int>>(
                                    new List<int>(precursors), 
                                    new List<int>(products)));
                        }

                        precursors.Clear();
                        products.Clear();
                        currentTargetId = targetId;
                    }

                    if (row[1].GetSafe(0) == 1)
                    {
                        precursors.Add(row[2].GetSafe(0));
                    }
                    else
                    {
                        products.Add(row[2].GetSafe(0));
                    }
                }

                // Flushes the final target after the loop; when the query returns no rows, this
                // adds the key -1 with two empty lists.
                scans.Add(
                    currentTargetId,
                    new Tuple<ICollection<int>, ICollection<int>>(
                        new List<int>(precursors),
                        new List<int>(products)));
            }

            return scans;
        }

        /// <summary>
        /// Counts the level-2 spectrum mappings with a neutral mass for each target; targets with
        /// none are absent, which GetHitsFromQuery treats as failing its threshold.
        /// </summary>
        private Dictionary<int, int> GetTotalIonsByTarget(IRepositoryFactory factory)
        {
            var totalIonMap = new Dictionary<int, int>();

            using (var repo = factory.GetDataRepository(true))
            {
                var sql = @"
select t.Id as TargetId,
       count(*) as TotalFragments
from Target t
inner join TargetObservedChargeStateMapping map on map.TargetId = t.Id
inner join Spectrum s on s.Id = map.SpectrumId
inner join NeutralMass m on m.Id = map.NeutralMassId
where s.Level = 2
group by t.Id;";

                foreach (var row in repo.RunRawSQL(sql))
                {
                    // Dictionary.Add would throw on a repeated id, but GROUP BY t.Id gives one row
                    // per target.
                    totalIonMap.Add(row[0].GetSafe(0), row[1].GetSafe(0));
                }
            }

            return totalIonMap;
        }

        /// <summary>
        /// Builds per-proteoform feature lists for three feature types: endogenous cleavage,
        /// monomer substitution and insertion or deletion. A row of any other type still creates
        /// the proteoform's key but adds nothing to it.
        /// </summary>
        private Dictionary<int, ICollection<IProteinFeature>> GetAppliedSequenceFeatures(IRepositoryFactory factory)
        {
            var dict = new Dictionary<int, ICollection<IProteinFeature>>();

            using (var repo = factory.GetDataRepository(true))
            {
                var sql = @"
select f.BiologicalProteoformId,
       f.StartIndex,
       f.EndIndex,
       f.Type,
       f.OriginalType,
       f.Description,
       f.ReplacementSequence
from AppliedSequenceFeature f;";

                foreach (var row in repo.RunRawSQL(sql))
                {
                    var biologicalProteoformId = row[0].GetSafe(0);

                    if (!dict.ContainsKey(biologicalProteoformId))
                    {
                        dict.Add(biologicalProteoformId, new List<IProteinFeature>());
                    }

                    var startIndex = row[1].GetSafe(0);
                    var endIndex = row[2].GetSafe(0);
                    // The stored integer is cast directly to the enum, so it must use the same
                    // numeric values as ProteinFeatureType.
                    var type = (Proteomics.ProteinFeatureType)row[3].GetSafe(0);
                    var originalType = row[4]?.ToString();
                    var description = row[5]?.ToString();
                    var replacementSequence = row[6]?.ToString();

                    if (type == Proteomics.ProteinFeatureType.EndogenousCleavage)
                    {
                        dict[biologicalProteoformId].Add(
                            ProteinFeature.CreateRangeProteinFeature(
                                startIndex, endIndex, Proteomics.ProteinFeatureType.EndogenousCleavage, originalType, description));
                    }
                    else if (type == Proteomics.ProteinFeatureType.MonomerSubstitution)
                    {
                        dict[biologicalProteoformId].Add(
                            ProteinFeature.CreateSnp(startIndex, replacementSequence));
                    }
                    else if (type == Proteomics.ProteinFeatureType.InsertionOrDeletion)
                    {
                        dict[biologicalProteoformId].Add(
                            ProteinFeature.CreateInDel(startIndex, endIndex, replacementSequence));
                    }
                }
            }

            return dict;
        }

        /// <summary>
        /// Raised from worker threads inside Parallel.ForEach, once after each file is merged, so
        /// handlers may run concurrently.
        /// </summary>
        public event EventHandler<ProgressUpdatedEventArgs> ProgressUpdated;

        /// <summary>
        /// Adds the run description used by GetResultSets to group hits into named result sets.
        /// </summary>
        private class PdsMinimalHit : MinimalHit
        {
            public string SearchName { get; set; }
        }
    }
}
