/*
 * Reads search results out of a result repository for a viewer, and writes data files back through
 * the same repository factory. Most read methods build SQL text with string.Format, fill in filter
 * conditions from CreateWhereClause and run it through RunRawSQL. They then fold the returned
 * rows, which arrive as lists of column objects, into result info objects, starting a new object
 * whenever the grouping id differs from the previous row. Each query opens its own repository from
 * Factory and disposes it before returning. Result set summaries and data files are fetched once
 * and cached in fields, and the fragment ion maps and the visible score types of the cached result
 * sets feed the proteoform results built by GetProteoformResultSummaryAux.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TopDown.ResultReport;
using TopDown.Results;
using TopDown.Database;
using TopDown.InstrumentData;
using TopDown.SpectralProcessing;
using TopDown.Interfaces;
using TopDown.Tools;
using TopDown.Reporting;

namespace TopDown.Viewer.Shared.Providers
{
    /// <summary>
    /// Provides access to the result data.
    /// </summary>
    public class ResultDataSetProvider : IReadOnlyDataSetProvider
    {
        /// <summary>
        /// The repository factory reference.
        /// </summary>
        public readonly IResultRepositoryFactory Factory;

        /// <summary>
        /// Cache for result set summaries.
        /// </summary>
        private IResultSetSummary[] _resultSets;

        /// <summary>
        /// Cache for data files.
        /// </summary>
        private DataFile[] _dataFiles;

        /// <summary>
        /// Gets the extended information provider.
        /// </summary>
        /// <value>
        /// The core information provider.
        /// </value>
        public IExtendedInformationProvider CoreInformationProvider { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResultDataSetProvider"/> class.
        /// </summary>
        public ResultDataSetProvider(IResultRepositoryFactory factory)
        {
            // Kept so that every later call can open a fresh repository; a null factory fails on
            // the next line with a NullReferenceException.
            Factory = factory;
            // The ion type lookups for the fragment ion maps go through this provider, which is
            // created once per instance. (The in-memory provider holds no extended lookups, so the
            // repository's own provider is kept.)
            CoreInformationProvider = factory.GetCoreInformationProvider();
        }

        /// <summary>
        /// Gets the result repository.
        /// </summary>
        /// <param name="autoCreateTransaction">If set to <c>true</c> [automatic create transaction].</param>
        /// <returns></returns>
        private IResultRepository GetResultRepository(bool autoCreateTransaction = false)
        {
            // Each call returns a new repository that the caller disposes with using; the flag is
            // passed straight to the factory.
            return Factory.GetResultRepository(autoCreateTransaction);
        }

        /// <summary>
        /// Saves the data files.
        /// </summary>
        /// <param name="dataFiles">The data files.</param>
        public void SaveDataFiles(IEnumerable<DataFile> dataFiles)
        {
            // Perform bulk insert.
            using (var repository = GetResultRepository(autoCreateTransaction: true))
            {
                // All inserts run on the one repository opened with autoCreateTransaction, and the
                // single Commit after the loop makes them permanent together; if an insert throws,
                // Commit is skipped and the repository is disposed.
                foreach (var dataFile in dataFiles)
                {
                    repository.BulkInsertDataFile(dataFile);
                }

                // Reached only after every insert has returned; an empty sequence still commits.
                repository.Commit();
            }
        }

        /// <summary>
        /// Gets the results.
        /// </summary>
        /// <param name="aggregationLevel">The search level.</param>
        /// <param name="searchId">The search identifier.</param>
        /// <param name="fdrCutoff">The false discovery rate cutoff.</param>
        /// <returns></returns>
        public IEnumerable<GenericResultInfo> GetGenericResults(AggregationLevel aggregationLevel, int searchId, double fdrCutoff)
        {
            using (var rep = GetResultRepository())
            {
                return rep.GetGenericResults(aggregationLevel, searchId, fdrCutoff);
            }
        }

        /// <summary>
        /// Gets the false discovery rate data.
        /// </summary>
        /// <param name="aggregationLevel">The search level.</param>
        /// <param name="searchId">The search identifier.</param>
        /// <returns></returns>
        public FalseDiscoveryRateData GetFalseDiscoveryRateData(AggregationLevel aggregationLevel, int searchId)
        {
            using (var rep = GetResultRepository())
            {
                return rep.GetFalseDiscoveryRateData(aggregationLevel, searchId);
            }
        }

        /// <summary>
        /// Gets the result sets.
        /// </summary>
        public IList<IResultSetSummary> GetResultSets()
        {
            // Filled on the first call and kept for the lifetime of this instance; nothing in this
            // class clears it, so later calls, including the per-row calls in
            // GetProteoformResultSummaryAux and GetProteoformSummaries, reuse the same array.
            if (_resultSets == null)
            {
                using (var rep = GetResultRepository())
                {
                    // ToArray materializes the summaries while the repository is still open.
                    _resultSets = rep.GetResultSets().ToArray();
                }
            }

            return _resultSets;
        }

        /// <summary>
        /// Gets the data files.
        /// </summary>
        public IList<DataFile> GetDataFiles()
        {
            // Same lazy cache as _resultSets: loaded once, never refreshed by this class.
            if (_dataFiles == null)
            {
                using (var rep = GetResultRepository())
                {
                    // Sorted by Name before caching, so every caller gets the files in name order.
                    _dataFiles = rep.GetDataFiles().OrderBy(x => x.Name).ToArray();
                }
            }

            return _dataFiles;
        }

        /// <summary>
        /// Gets the data files.
        /// </summary>
        public IList<IDataFileSummary> GetDataFileSummaries()
        {
            // Columns are selected in a fixed order and read back by position below, so adding or
            // moving a column here means changing the indexes in the Select.
            const string sql = @"select f.Id, f.Name, f.Description, f.FilePath, f.CreationDate, f.Creator from DataFile f order by f.Name;";
            return RunRawSQL(sql)
                .Select(x => (IDataFileSummary) new DataFileSummary
                    {
                        // GetSafe and GetSafeString convert each column object; 0 and new
                        // DateTime() are passed in as default values for the numeric and date
                        // columns.
                        Id = x[0].GetSafe(0),
                        Name = x[1].GetSafeString(),
                        Description = x[2].GetSafeString(),
                        FilePath = x[3].GetSafeString(),
                        CreationDate = x[4].GetSafe(new DateTime()),
                        Creator = x[5].GetSafeString()
                    })
                .ToList();
        }

        /// <summary>
        /// Gets the spectrum.
        /// </summary>
        /// <param name="spectrumId">The spectrum identifier.</param>
        public Spectrum GetSpectrum(int spectrumId)
        {
            using (var rep = GetResultRepository())
            {
                return rep.GetSpectrum(spectrumId);
            }
        }

        /// <summary>
        /// Gets the project categories.
        /// </summary>
        public IEnumerable<ProjectCategory> GetProjectCategories()
        {
            using (var rep = GetResultRepository())
            {
                return rep.GetProjectCategories();
            }
        }

        /// <summary>
        /// Gets the spectra.
        /// </summary>
        /// <param name="hitId">The hit identifier.</param>
        public IEnumerable<ISpectrumSummary> GetSpectra(int hitId)
        {
            using (var rep = GetResultRepository())
            {
                return rep.GetSpectra(hitId);
            }
        }

        /// <summary>
        /// Gets the result parameters.
        /// </summary>
        public IEnumerable<IResultParameter> GetResultParameters()
        {
            // The left outer join keeps parameters whose ResultSetId matches no ResultSet row;
            // their SearchName column comes back null.
            const string sql = @"
select p.GroupName,
       s.Name as SearchName,
       p.Name,
       p.Value
from ResultParameter p
left outer join ResultSet s on s.Id = p.ResultSetId;";
            // RunRawSQL has already materialized the rows, but this Select is deferred, so each
            // enumeration of the result builds new ResultParameter objects from those rows.
            return RunRawSQL(sql)
                .Select(row => new ResultParameter(row[0].GetSafeString(),
                    row[1].GetSafeString(), row[2].GetSafeString(), row[3].GetSafeString()));
        }

        /// <summary>
        /// Gets the result summary.
        /// </summary>
        /// <param name="dataFileIds">The data file filter identifier collection.</param>
        /// <param name="resultSetIds">The result set filter identifier collection.</param>
        /// <param name="scoreTypes">The score types.</param>
        /// <param name="falseDiscoveryRateCutoff">The false discovery rate cutoff.</param>
        public SearchResultSummary GetResultSummary(ICollection<int> dataFileIds, IList<int> resultSetIds, IList<IScoreType> scoreTypes, double falseDiscoveryRateCutoff)
        {
            // The q-value condition is included here, and the query below names its confidence
            // table q, which that condition refers to.
            var whereClauseList = CreateWhereClause(dataFileIds, resultSetIds, falseDiscoveryRateCutoff);
            // {0} receives either nothing when no filters apply (string.Format writes a null
            // argument as empty), or "and " followed by the conditions, appended after the fixed
            // AggregationLevel test. Rows come out grouped per entry and result set, ordered by
            // global q-value.
            var sql = string.Format(@"
select e.Id,
  e.AccessionNumber as Accession, 
  e.UniprotId, 
  e.Description as Description, 
  h.ResultSetId,
  min(s.Value) as MinResultValue,
  max(s.Value) as MaxResultValue,
  min(q.GlobalQValue) as GlobalQValue,
  map.ScoreTypeId
from GlobalQualitativeConfidence q
cross join Entry e on e.Id = q.ExternalId
cross join ResultSetToScoreType map on map.ResultSetId = h.ResultSetId and map.ScoreTypeId = s.ScoreTypeId and map.IsDefault = 1
cross join Isoform i on i.EntryId = e.Id
cross join BiologicalProteoform bio on bio.IsoformId = i.Id
cross join Hit h on h.ChemicalProteoformId = bio.ChemicalProteoformId
cross join HitScore s on s.HitId = h.Id
where q.AggregationLevel = 3 {0}
group by e.Id, h.ResultSetId
order by GlobalQvalue;", whereClauseList.Count > 0 ? "and " + String.Join(" AND ", whereClauseList) : null);

            var entryResults = new List<ProteinEntryResultInfo>();

            // Rows are folded into one ProteinEntryResultInfo per run of consecutive rows with the
            // same entry id; -1 only marks that no row has been seen yet.
            var currentEntryId = -1;
            ProteinEntryResultInfo currentEntryInfo = null;
            // The score type is read from the first row only and then reused for every row, so all
            // rows are taken to carry the same default score type.
            IScoreType repForward = null;

            // ID = 0, Accession = 1, UniprotId = 2, Description = 3, ResultSetId = 4, MinResultValue = 5, MaxResultValue = 6, GlobalQValue = 7, ScoreTypeId = 8
            foreach (var resultRow in RunRawSQL(sql))
            {
                var entryId = resultRow[0].GetSafe(0);
                // Rows are ordered by q-value, not by id, so only consecutive rows with the same
                // id merge; a later row with an id seen before starts a new entry object.
                if (entryId != currentEntryId)
                {
                    currentEntryId = entryId;
                    // SearchScores has one slot per requested result set, in the order of
                    // resultSetIds; slots that no row fills stay null.
                    currentEntryInfo = new ProteinEntryResultInfo
                    {
                        Id = entryId,
                        Accession = resultRow[1]?.ToString(),
                        UniprotId = resultRow[2]?.ToString(),
                        Description = resultRow[3]?.ToString(),
                        SearchScores = new double?[resultSetIds.Count],
                        GlobalQValue = resultRow[7].GetSafe(0.0)
                    };

                    entryResults.Add(currentEntryInfo);
                }

                if (repForward == null)
                {
                    var scoreTypeId = resultRow[8].GetSafe(0);
                    // Single throws when no score type, or more than one, in scoreTypes has this
                    // id.
                    repForward = scoreTypes.Single(x => x.Id == scoreTypeId);
                }
                
                var searchResultId = resultRow[4].GetSafe(0);
                // Maps the row's result set to its position in resultSetIds; for example, with
                // resultSetIds [7, 4] a row for result set 4 writes slot 1.
                var currentSearchIndex = resultSetIds.FindIndex(x => x == searchResultId);
                // For LowerIsBetter the group minimum is the best score, otherwise the maximum;
                // for example, values 12 and 30 give 12 for a lower-is-better score and 30 for any
                // other.
                currentEntryInfo.SearchScores[currentSearchIndex] = repForward.ScoreDirection == ScoreDirection.LowerIsBetter
                    ? resultRow[5].GetSafe(0.0)
                    : resultRow[6].GetSafe(0.0);
            }

            // Entries stay in the order their first row arrived, that is, by ascending global
            // q-value.
            return new SearchResultSummary(entryResults);
        }

        /// <summary>
        /// Gets the result summary.
        /// </summary>
        /// <param name="dataFileIds">The data file filter identifier collection.</param>
        /// <param name="resultSetIds">The result set filter identifier collection.</param>
        /// <param name="scoreTypeIdForSort">The score type id for sort.</param>
        public SearchResultSummary GetResultSummary(ICollection<int> dataFileIds, IList<int> resultSetIds, int scoreTypeIdForSort)
        {
            // No q-value condition is built, because this query joins no global confidence table;
            // the filters are only data files and result sets.
            var whereClauseList = CreateWhereClause(dataFileIds, resultSetIds, null);
            // {0} is the score type used for sorting and {1} the conditions joined by AND.
            // Subquery x takes, per entry, the lowest value of that score type; ordering first by
            // "x.ResultScore IS NULL" puts entries with such a value (0) before those without (1),
            // then sorts ascending by the value.
            var sql = string.Format(@"
select e.Id,
  e.AccessionNumber as Accession, 
  e.UniprotId, 
  e.Description as Description, 
  h.ResultSetId,
  s.Value as ResultScore,
  x.ResultScore as SortingScore
from Entry e
inner join LocalQualitativeConfidence lq on lq.ExternalId = e.Id AND lq.AggregationLevel = 3
inner join Hit h on h.Id = lq.HitId
inner join HitScore s on s.HitId = h.Id
inner join ResultSetToScoreType map on map.ResultSetId = h.ResultSetId and map.ScoreTypeId = s.ScoreTypeId and map.IsDefault = 1
inner join 
(
	select e.Id, min(s.Value) as ResultScore
	from Entry e
	inner join LocalQualitativeConfidence lq on lq.ExternalId = e.Id AND lq.AggregationLevel = 3
	inner join Hit h on h.Id = lq.HitId
	left outer join HitScore s on s.HitId = h.Id and s.ScoreTypeId = {0}
	group by e.Id
) x on x.Id = e.Id
where {1}
group by e.Id, h.ResultSetId
order by x.ResultScore IS NULL, x.ResultScore;", scoreTypeIdForSort, string.Join(" AND ", whereClauseList));

            var entryResults = new List<ProteinEntryResultInfo>();

            // Same folding as the overload above: a new entry object begins whenever the id
            // differs from the previous row.
            var currentEntryId = -1;
            ProteinEntryResultInfo currentEntryInfo = null;

            // ID = 0, Accession = 1, UniprotId = 2, Description = 3, ResultSetId = 4, ResultScore = 5, SortingScore = 6
            foreach (var resultRow in RunRawSQL(sql))
            {
                var entryId = resultRow[0].GetSafe(0);
                if (entryId != currentEntryId)
                {
                    currentEntryId = entryId;
                    currentEntryInfo = new ProteinEntryResultInfo
                    {
                        Id = entryId,
                        Accession = resultRow[1]?.ToString(),
                        UniprotId = resultRow[2]?.ToString(),
                        Description = resultRow[3]?.ToString(),
                        SearchScores = new double?[resultSetIds.Count]
                    };

                    entryResults.Add(currentEntryInfo);
                }

                var searchResultId = resultRow[4].GetSafe(0);
                var currentSearchIndex = resultSetIds.FindIndex(x => x == searchResultId);
                // Stores the score column directly, with no choice between minimum and maximum;
                // GlobalQValue is left unset in this overload.
                currentEntryInfo.SearchScores[currentSearchIndex] = resultRow[5].GetSafe(0.0);
            }

            return new SearchResultSummary(entryResults);
        }

        /// <summary>
        /// Gets the isoform result summary.
        /// </summary>
        /// <param name="proteinEntryId">The protein entry identifier.</param>
        /// <param name="dataFileIds">The data file filter identifier collection.</param>
        /// <param name="resultSetIds">The result set filter identifier collection.</param>
        /// <param name="scoreTypes">The scores.</param>
        /// <param name="falseDiscoveryRateCutoff">The false discovery rate cutoff.</param>
        public IEnumerable<IsoformResultInfo> GetIsoformResultSummary(int proteinEntryId, ICollection<int> dataFileIds, IList<int> resultSetIds, IList<IScoreType> scoreTypes, double falseDiscoveryRateCutoff, bool hasFalseDiscoveryEstimates)
        {
            // The q-value condition is only built when estimates exist, because only the first
            // query below has a q alias to apply it to.
            var whereClauseList = CreateWhereClause(dataFileIds, resultSetIds, hasFalseDiscoveryEstimates ? falseDiscoveryRateCutoff : (double?)null);

            string sql;
            if (hasFalseDiscoveryEstimates)
            {
                // {0} is the protein entry id and {1} the conditions joined by "and". A missing
                // global q-value becomes 1 through ifnull, and isoforms are ordered by their
                // smallest level-2 global q-value found in subquery x.
                sql = string.Format(@"
select i.Id as IsoformId,
  i.AccessionNumber,
  i.Sequence,
  i.Description,
  i.EntryId,
  h.ResultSetId,
  min(s.Value) as MinResultValue,
  max(s.Value) as MaxResultValue,
  ifnull(q.GlobalQvalue, 1) as GlobalQValue,
  map.ScoreTypeId
from GlobalQualitativeConfidence q
inner join Isoform i on i.Id = q.ExternalId
inner join BiologicalProteoform bio on bio.IsoformId = i.Id
inner join Hit h on h.ChemicalProteoformId = bio.ChemicalProteoformId
inner join HitScore s on s.HitId = h.Id
inner join ResultSetToScoreType map on map.ResultSetId = h.ResultSetId and map.ScoreTypeId = s.ScoreTypeId and map.IsDefault = 1
inner join 
(
	select i.Id, min(q.GlobalQvalue) as ResultScore
	from Isoform i
	inner join GlobalQualitativeConfidence q on q.ExternalId = i.Id AND q.AggregationLevel = 2
	group by i.Id
) x on x.Id = i.Id
where q.AggregationLevel = 2 and i.EntryId = {0} and {1}
group by i.Id, h.ResultSetId
order by x.ResultScore;", proteinEntryId, string.Join(" and ", whereClauseList));
            }
            else
            {
                // Without estimates the local q-value of each hit is returned in column 8 instead
                // of a global one, and isoforms are ordered by accession number.
                sql = string.Format(@"
select i.Id as IsoformId,
  i.AccessionNumber,
  i.Sequence,
  i.Description,
  i.EntryId,
  h.ResultSetId,
  min(s.Value) as MinResultValue,
  max(s.Value) as MaxResultValue,
  lq.QValue,
  map.ScoreTypeId
from Isoform i
inner join LocalQualitativeConfidence lq on lq.ExternalId = i.Id AND lq.AggregationLevel = 2
inner join Hit h on h.Id = lq.HitId
inner join HitScore s on s.HitId = h.Id
inner join ResultSetToScoreType map on map.ResultSetId = h.ResultSetId and map.ScoreTypeId = s.ScoreTypeId and map.IsDefault = 1
where i.EntryId = {0} and {1}
group by i.Id, h.ResultSetId
order by i.AccessionNumber;", proteinEntryId, string.Join(" AND ", whereClauseList));
            }
            

            var isoforResults = new List<IsoformResultInfo>();
            var currentIsoformId = -1;
            IsoformResultInfo currentIsoformInfo = null;
            // As in GetResultSummary, the score type comes from the first row and decides for
            // every later row whether the minimum or the maximum column is stored.
            IScoreType repForward = null;

            // IsoformId = 0 ,  AccessionNumber = 1, Sequence = 2,  Description = 3, EntryId = 4, ResultSetId = 5, MinResultValue = 6, MaxResultValue = 7, QValue = 8, ScoreTypeId = 9
            foreach (var resultRow in RunRawSQL(sql))
            {
                var entryId = resultRow[0].GetSafe(0);
                // Groups consecutive rows of the same isoform; the variable entryId holds the
                // isoform id from column 0.
                if (entryId != currentIsoformId)
                {
                    currentIsoformId = entryId;
                    currentIsoformInfo = new IsoformResultInfo
                    {
                        IsoformId = resultRow[0].GetSafe(0),
                        AccessionNumber = resultRow[1]?.ToString(),
                        Sequence = resultRow[2]?.ToString(),
                        Description = resultRow[3]?.ToString(),
                        EntryId = resultRow[4].GetSafe(0),
                        SearchScores = new double?[resultSetIds.Count]
                    };

                    // Column 8 holds a global q-value only in the first query; in the other it is
                    // the local QValue, so it is not copied then and GlobalQValue keeps its
                    // default.
                    if (hasFalseDiscoveryEstimates)
                    {
                        currentIsoformInfo.GlobalQValue = resultRow[8].GetSafe(0.0);
                    }

                    isoforResults.Add(currentIsoformInfo);
                }

                if (repForward == null)
                {
                    var scoreTypeId = resultRow[9].GetSafe(0);
                    repForward = scoreTypes.Single(x => x.Id == scoreTypeId);
                }

                var searchResultId = resultRow[5].GetSafe(0);
                // The slot index follows the caller's resultSetIds order, as in GetResultSummary.
                var currentSearchIndex = resultSetIds.FindIndex(x => x == searchResultId);
                currentIsoformInfo.SearchScores[currentSearchIndex] = repForward.ScoreDirection == ScoreDirection.LowerIsBetter
                    ? resultRow[6].GetSafe(0.0)
                    : resultRow[7].GetSafe(0.0);
            }

            // Isoforms keep the order of the query: by q-value with estimates, by accession
            // without.
            return isoforResults;
        }

        /// <summary>
        /// Gets the proteoform result summary for a particular isoform.
        /// </summary>
        /// <param name="isoformId">The isoform identifier.</param>
        /// <param name="dataFileIds">The data file filter identifier collection.</param>
        /// <param name="resultSetIds">The result set filter identifier collection.</param>
        /// <param name="falseDiscoveryRateCutoff">The false discovery rate cutoff.</param>
        /// <param name="hasFalseDiscoveryEstimates">If true then the aggregated FDR values should be used.</param>
        public IEnumerable<ProteoformResultInfo> GetProteoformResultSummary(int isoformId, ICollection<int> dataFileIds, IList<int> resultSetIds, double falseDiscoveryRateCutoff, bool hasFalseDiscoveryEstimates)
        {
            // As in GetIsoformResultSummary, the cutoff is applied only when the estimate query,
            // which has the q alias, is used.
            var whereClauseList = CreateWhereClause(dataFileIds, resultSetIds, hasFalseDiscoveryEstimates ? falseDiscoveryRateCutoff : (double?)null);

            string sql;
            if (hasFalseDiscoveryEstimates)
            {
                // Subquery x aggregates per biological proteoform and score type at global level 1
                // and records the smallest level-0 local q-value of its hits; joining x back on
                // that q-value picks the hit whose local q-value equals it, returned as BestHitId.
                // {0} and {2} both receive the isoform id, {1} the conditions.
                sql = string.Format(@"
select x.*, h.Id as BestHitId
from Hit h 
inner join LocalQualitativeConfidence lq on lq.HitId = h.Id and lq.AggregationLevel = 0
inner join BiologicalProteoform bio on bio.ChemicalProteoformId = h.ChemicalProteoformId
inner join 
(
	select bio.Id as ProteoformId, 
				 min(q.GlobalQvalue) as GlobalQvalue, 
				 h.ResultSetId,
				 s.ScoreTypeId,
				 min(s.Value) as MinResultValue,
				 ifnull(bio.StartIndex, 0) as StartIndex, 
				 ifnull(bio.EndIndex, 0) as EndIndex,
				 p.Sequence, 
				 p.ModificationHash as HashCode, 
				 p.NTerminalModificationId, 
				 p.CTerminalModificationId, 
				 p.Id as ChemicalProteoformId,
				 p.MonoisotopicMass as TheoreticalMonoisotopicMass,
				 h.ObservedPrecursorMass as ObservedMonoisotopicMass,
				 f.Id as DataFileId,
				 f.Name as DataFileName,
				 f.FilePath as DataFilePath,
				 bio.ProteoformRecordNum,
				 max(s.Value) as MaxResultValue,
                 min(lq.Qvalue) as LocalHitQValue
	from GlobalQualitativeConfidence q
	inner join BiologicalProteoform bio on bio.Id = q.ExternalId
	inner join Hit h on h.ChemicalProteoformId = bio.ChemicalProteoformId
    inner join LocalQualitativeConfidence lq on lq.HitId = h.Id and lq.AggregationLevel = 0
	inner join DataFile f on f.Id = h.DataFileId
	inner join HitScore s on s.HitId = h.Id
	inner join ResultSetToScoreType map on map.ResultSetId = h.ResultSetId and map.ScoreTypeId = s.ScoreTypeId and map.IsVisible = 1
	inner join ChemicalProteoform p on p.Id = h.ChemicalProteoformId
    where q.AggregationLevel = 1 AND bio.IsoformId = {0} AND {1}
	group by bio.Id, s.ScoreTypeId
	order by q.GlobalQvalue
) x on x.LocalHitQValue = lq.Qvalue
where bio.IsoformId = {2}
group by x.ProteoformId, x.ResultSetId, x.ScoreTypeId
order by x.GlobalQvalue;", isoformId, string.Join(" AND ", whereClauseList), isoformId);
            }
            else
            {
                // Without estimates, hits are taken directly; subquery x supplies the default
                // score for the first requested result set (0 when resultSetIds is empty, through
                // FirstOrDefault), and ordering on "x.Value IS NULL" puts hits lacking that score
                // last.
                sql = string.Format(@"
select bio.Id as ProteoformId, 
       x.Value,
       h.ResultSetId,
       s.ScoreTypeId,
       min(s.Value) as MinResultValue,
       ifnull(bio.StartIndex, 0) as StartIndex, 
       ifnull(bio.EndIndex, 0) as EndIndex,
       p.Sequence, 
       p.ModificationHash as HashCode, 
       p.NTerminalModificationId, 
       p.CTerminalModificationId, 
       h.Id as HitId,
       p.MonoisotopicMass as TheoreticalMonoisotopicMass,
       h.ObservedPrecursorMass as ObservedMonoisotopicMass,
       f.Id as DataFileId,
       f.Name as DataFileName,
       f.FilePath as DataFilePath,
       bio.ProteoformRecordNum,
       max(s.Value) as MaxResultValue,
       lq.QValue as LocalHitQValue,
       h.Id as BestHitId
from Hit h
inner join DataFile f on f.Id = h.DataFileId
inner join HitScore s on s.HitId = h.Id
inner join ResultSetToScoreType map on map.ResultSetId = h.ResultSetId and map.ScoreTypeId = s.ScoreTypeId and map.IsVisible = 1
inner join LocalQualitativeConfidence lq on lq.HitId = h.Id AND lq.AggregationLevel = 1
inner join BiologicalProteoform bio on bio.Id = lq.ExternalId
inner join ChemicalProteoform p on p.Id = h.ChemicalProteoformId
left outer join
(
  select h2.Id, s2.Value
  from Hit h2
  inner join HitScore s2 on s2.HitId = h2.Id
  inner join ResultSetToScoreType map2 on map2.ResultSetId = {0} and map2.ScoreTypeId = s2.ScoreTypeId and map2.IsDefault = 1
) x on x.Id = h.Id
where bio.IsoformId = {1} AND {2}
group by bio.Id, s.ScoreTypeId
order by x.Value IS NULL, x.Value;", resultSetIds.FirstOrDefault(), isoformId, string.Join(" AND ", whereClauseList));
            }

            // Ions are loaded for every hit of the isoform up front, so the row builder can attach
            // them by hit id without another query per proteoform.
            var fragmentIonMap = GetFragmentIonMap(isoformId);

            // Both queries return the same column layout, which GetProteoformResultSummaryAux
            // reads by position.
            return GetProteoformResultSummaryAux(sql, fragmentIonMap);
        }

        /// <summary>
        /// Gets all proteoform summaries.
        /// </summary>
        /// <param name="dataFileIds">The data file filter identifier collection.</param>
        /// <param name="resultSetIds">The result set filter identifier collection.</param>
        /// <param name="scoreTypes">The score types.</param>
        /// <param name="falseDiscoveryRateCutoff">The false discovery rate cutoff.</param>
        public IList<ProteoformCentricInfo> GetAllProteoforms(ICollection<int> dataFileIds, ICollection<int> resultSetIds, IList<IScoreType> scoreTypes, double falseDiscoveryRateCutoff)
        {
            // The conditions include the cutoff and refer to q, the confidence alias in the inner
            // query.
            var whereClauseList = CreateWhereClause(dataFileIds, resultSetIds, falseDiscoveryRateCutoff);

            // {0} adds the conditions after the level-1 test, or nothing when the list is empty.
            // {1} is the cutoff again, applied to the entry-level global q-value joined on
            // x.EntryId, so a proteoform is kept only if its entry also passes. The invariant
            // culture keeps the decimal point a ".", e.g. 0.05 rather than 0,05.
            var preSql = string.Format(@"
select x.*
from 
(
	select bio.Id as ProteoformId, 
				 bio.ProteoformRecordNum,
				 i.AccessionNumber,
				 min(q.GlobalQvalue) as GlobalQvalue, 
				 map.ScoreTypeId,
				 min(s.Value) as MinResultValue,
				 max(s.Value) as MaxResultValue,
				 p.MonoisotopicMass,
         i.EntryId
	from GlobalQualitativeConfidence q
	inner join BiologicalProteoform bio on bio.Id = q.ExternalId
	inner join ChemicalProteoform p on p.Id = bio.ChemicalProteoformId
	inner join Isoform i on i.Id = bio.IsoformId
	inner join Hit h on h.ChemicalProteoformId = bio.ChemicalProteoformId
	inner join HitScore s on s.HitId = h.Id
	inner join ResultSetToScoreType map on map.ResultSetId = h.ResultSetId and map.ScoreTypeId = s.ScoreTypeId and map.IsVisible = 1
    where q.AggregationLevel = 1 {0}
	group by bio.Id, map.ScoreTypeId
	order by GlobalQvalue
) as x
inner join GlobalQualitativeConfidence q on q.ExternalId = x.EntryId and q.AggregationLevel = 3
where q.GlobalQvalue <= {1};", whereClauseList.Count > 0 ? "and " + string.Join(" AND ", whereClauseList) : null, falseDiscoveryRateCutoff.ToString(CultureInfo.InvariantCulture));

            // Score type ids in the order of scoreTypes; a score type's position here is also its
            // slot in SearchScores and its index in scoreTypes.
            var indMap = scoreTypes
                .Select(x => x.Id).ToArray();

            // ProteoformId = 0, ProteoformRecordNum = 1, AccessionNumber = 2, GlobalQValue = 3, ScoreTypeId = 4, MinResultValue = 5, MaxResultValue = 6, MonoisotopicMass = 7, EntryId = 8
            var result = new List<ProteoformCentricInfo>();
            var currentProteoformId = -1;
            ProteoformCentricInfo currentProteoformCentricInfo = null;

            // Rows come per proteoform and score type; consecutive rows of one proteoform fill one
            // object's score slots.
            foreach (var resultRow in RunRawSQL(preSql))
            {
                int proteoformId = resultRow[0].GetSafe(0);
                if (proteoformId != currentProteoformId)
                {
                    currentProteoformId = proteoformId;
                    currentProteoformCentricInfo = new ProteoformCentricInfo
                    {
                        ProteoformId = proteoformId,
                        ProteoformRecordNum = resultRow[1].GetSafe(0),
                        Accession = resultRow[2].ToString(),
                        GlobalQValue = resultRow[3].GetSafe(0.0),
                        SearchScores = new double?[scoreTypes.Count],
                        Mass = resultRow[7].GetSafe(0.0)
                    };

                    result.Add(currentProteoformCentricInfo);
                }

                var scoreTypeId = resultRow[4].GetSafe(0);
                // For example, scoreTypes with ids [2, 5] and a row for score type 5 give index 1,
                // so the row fills SearchScores[1] using scoreTypes[1].ScoreDirection.
                var scoreIndex = indMap.FindIndex(x => x == scoreTypeId);

                // Each score type decides for itself between the minimum and maximum column,
                // unlike the single first-row choice in GetResultSummary.
                currentProteoformCentricInfo.SearchScores[scoreIndex] = scoreTypes[scoreIndex].ScoreDirection == ScoreDirection.LowerIsBetter
                    ? resultRow[5].GetSafe(0.0)
                    : resultRow[6].GetSafe(0.0);
            }

            return result;
        }

        /// <summary>
        /// Gets the proteoform summaries.
        /// </summary>
        /// <param name="proteoformId">The proteoform identifier.</param>
        /// <param name="dataFileIds">The data file filter identifier collection.</param>
        /// <param name="resultSetIds">The result set filter identifier collection.</param>
        /// <param name="scoreTypes">The score types.</param>
        /// <param name="falseDiscoveryRateCutoff">The false discovery rate cutoff.</param>
        public IEnumerable<ProteoformMinimalInfo> GetProteoformSummaries(int proteoformId, ICollection<int> dataFileIds, IList<int> resultSetIds, IList<IScoreType> scoreTypes, double falseDiscoveryRateCutoff)
        {
            // No q-value condition is added; q is joined with a left outer join, so hits without a
            // level-0 global q-value remain and their GlobalQValue column is null.
            var whereClauseList = CreateWhereClause(dataFileIds, resultSetIds, null);

            // {0} is the proteoform id, {1} the conditions joined by AND. There is no grouping:
            // each hit yields one row per visible score type, ordered by global q-value.
            var sql = string.Format(@"
select bio.Id as ProteoformId,
       h.Id as HitId,
       q.GlobalQvalue, 
       h.ResultSetId,
       s.ScoreTypeId,
       s.Value as ResultScore,
       f.Id as DataFileId,
       f.Name as DataFileName,
       f.FilePath as DataFilePath,
       bio.ProteoformRecordNum
from BiologicalProteoform bio
inner join ChemicalProteoform p on p.Id = bio.ChemicalProteoformId
inner join Hit h on h.ChemicalProteoformId = p.Id
inner join LocalQualitativeConfidence lq on lq.HitId = h.Id AND lq.AggregationLevel = 0
inner join HitScore s on s.HitId = h.Id
inner join ResultSetToScoreType map on map.ResultSetId = h.ResultSetId and map.ScoreTypeId = s.ScoreTypeId and map.IsVisible = 1
left outer join GlobalQualitativeConfidence q on q.HitId = h.Id AND q.AggregationLevel = 0
inner join DataFile f on f.Id = h.DataFileId
where bio.Id = {0} AND {1}
order by q.GlobalQvalue;", proteoformId, string.Join(" AND ", whereClauseList));

            var indMap = scoreTypes.Select(x => x.Id).ToArray();

            // ProteoformId = 0, HitId = 1, GlobalQValue = 2, ResultSetId = 3, ScoreTypeId = 4, ResultScore = 5, DataFileId = 6, DataFileName = 7, DataFilePath = 8, ProteoformRecordNum = 9
            var result = new List<ProteoformMinimalInfo>();
            // A new ProteoformMinimalInfo starts whenever the hit id differs from the previous
            // row, so a hit's score rows land on one object while they are consecutive.
            var currentHitId = -1;
            ProteoformMinimalInfo currentProteoformInfo = null;

            foreach (var resultRow in RunRawSQL(sql))
            {
                var hitId = resultRow[1].GetSafe(0);
                if (hitId != currentHitId)
                {
                    currentHitId = hitId;
                    // ProteoformId is taken from the argument rather than from column 0; the where
                    // filter makes both the same bio.Id.
                    currentProteoformInfo = new ProteoformMinimalInfo
                    {
                        ProteoformId = proteoformId,
                        HitId = hitId,
                        GlobalQValue = resultRow[2].GetSafe(0.0),
                        SearchScores = new double?[scoreTypes.Count],
                        DataFileId = resultRow[6].GetSafe(0),
                        DataFileName = resultRow[7]?.ToString(),
                        DataFilePath = resultRow[8]?.ToString(),
                        ProteoformRecordNum = resultRow[9].GetSafe(0)
                    };

                    result.Add(currentProteoformInfo);
                }

                resultRow[3].GetSafe(0);
                var scoreTypeId = resultRow[4].GetSafe(0);

                var visibleScoreTypesResultSet = new HashSet<IScoreType>();
                foreach (var resultSet in GetResultSets())
                {
                    for (var idx = 0; idx < resultSet.ScoreTypes.Count; idx++)
                    {
                        if (resultSet.ScoreVisibilityFlags[idx])
                        {
                            visibleScoreTypesResultSet.Add(resultSet.ScoreTypes[idx]);
                        }
                    }
                }

                // Same position mapping as GetAllProteoforms: the index of the score type id in
                // scoreTypes picks the slot, e.g. ids [2, 5] and score type 2 fill slot 0.
                var scoreIndex = indMap.FindIndex(x => x == scoreTypeId);
                // Stores the hit's own score; with one hit per object there is no minimum or
                // maximum to pick.
                currentProteoformInfo.SearchScores[scoreIndex] = resultRow[5].GetSafe(0.0);
            }

            return result;
        }

        /// <summary>
        /// Gets the proteoform result.
        /// </summary>
        /// <param name="hitId">The hit identifier.</param>
        public ProteoformResultInfo GetProteoformResult(int hitId)
        {
            // Same column layout as the non-estimate query in GetProteoformResultSummary, but
            // restricted by {0} to one hit; global q-values come from a left outer join and are
            // folded with min per proteoform and score type.
            var sql = string.Format(@"
select bio.Id as ProteoformId, 
       min(q.GlobalQvalue) as GlobalQvalue, 
       h.ResultSetId,
       s.ScoreTypeId,
       min(s.Value) as MinResultValue,
       ifnull(bio.StartIndex, 0) as StartIndex, 
       ifnull(bio.EndIndex, 0) as EndIndex,
       p.Sequence, 
       p.ModificationHash as HashCode, 
       p.NTerminalModificationId, 
       p.CTerminalModificationId, 
       h.Id as HitId,
       p.MonoisotopicMass as TheoreticalMonoisotopicMass,
       h.ObservedPrecursorMass as ObservedMonoisotopicMass,
       f.Id as DataFileId,
       f.Name as DataFileName,
       f.FilePath as DataFilePath,
       bio.ProteoformRecordNum,
       max(s.Value) as MaxResultValue,
       lq.QValue as LocalHitQValue,
       h.Id as BestHitId
from Hit h
inner join DataFile f on f.Id = h.DataFileId
inner join HitScore s on s.HitId = h.Id
inner join ResultSetToScoreType map on map.ResultSetId = h.ResultSetId and map.ScoreTypeId = s.ScoreTypeId and map.IsVisible = 1
inner join LocalQualitativeConfidence lq on lq.HitId = h.Id AND lq.AggregationLevel = 0
left outer join BiologicalProteoform bio on bio.Id = lq.ExternalId
inner join ChemicalProteoform p on p.Id = h.ChemicalProteoformId
left outer join GlobalQualitativeConfidence q on q.HitId = h.Id AND q.AggregationLevel = 0
where h.Id = {0}
group by bio.Id, s.ScoreTypeId
order by q.GlobalQvalue;", hitId);

            // Only this hit's ions are loaded, keyed by its id so GetProteoformResultSummaryAux
            // can attach them.
            var fragmentIonMap = GetFragmentIonMapByHit(hitId);

            // SingleOrDefault gives null when the query returns no rows and throws if the rows
            // yield more than one proteoform object.
            return GetProteoformResultSummaryAux(sql, fragmentIonMap).SingleOrDefault();
        }

        /// <summary>
        /// Gets the fragment ion map by hit.
        /// </summary>
        /// <param name="hitId">The hit identifier.</param>
        private Dictionary<int, ICollection<IMatchingIon>> GetFragmentIonMapByHit(int hitId)
        {
            // Every ion is stored under the hitId argument, since the query is filtered to that
            // hit; column 0 is therefore not read.
            var map = new Dictionary<int, ICollection<IMatchingIon>>();

            // ToDictionary throws if two ion types share an Id.
            var ionTypes = CoreInformationProvider.GetIonTypes().ToDictionary(x => x.Id);
            // Ordered by ion type and cleavage site, which becomes the order of the ion list.
            var sqlIon = string.Format(@"
select ion.HitId,
  ion.IonTypeId,
  ion.ObservedMz,
  ion.TheoreticalMz,
  ion.Charge,
  ion.IonNumber,
  ion.CleavageSiteIndex 
from MatchingIon ion 
where ion.HitId = {0}
order by ion.HitId, ion.IonTypeId, ion.CleavageSiteIndex;", hitId);

            // HitId = 0, IonTypeId = 1, ObservedMz = 2, TheoreticalMz = 3, Charge = 4, IonNumber = 5, CleavageSiteIndex = 6
            foreach (var resultRow in RunRawSQL(sqlIon))
            {
                // The IonTypeId column is looked up by ion type id. It must hold a string equal
                // to an Id: any other value becomes null through "as", and then the dictionary
                // lookup throws.
                var ionTypeName = resultRow[1] as string;
                // The list is created on the first row, so a hit without ions leaves the map empty
                // rather than holding an empty list.
                if (!map.ContainsKey(hitId)) { map.Add(hitId, new List<IMatchingIon>()); }

                map[hitId]
                    .Add(new MatchingIon(ionTypeName, resultRow[2].GetSafe(0.0), resultRow[3].GetSafe(0.0), resultRow[4].GetSafe(0), resultRow[5].GetSafe(0), resultRow[6].GetSafe(0), false, null)
                    {
                        IonType = ionTypes[ionTypeName]
                    });
            }

            // Holds at most one key.
            return map;
        }

        /// <summary>
        /// Determines whether this instance has false discovery estimates.
        /// </summary>
        /// <returns></returns>
        public bool HasFalseDiscoveryEstimates()
        {
            // exists(...) yields 0 or 1; limit 1 lets the inner scan stop after the first
            // DecoyScore row.
            var queryForDecoyTable = @"select exists(select 1 from DecoyScore limit 1);";
            // The unboxing cast requires the result to be a boxed long; any other boxed type
            // throws InvalidCastException.
            return ((long) RunRawSQLSingleResult(queryForDecoyTable) > 0);
        }

        /// <summary>
        /// Gets the proteoform result summary.
        /// </summary>
        /// <param name="sql">The sql.</param>
        /// <param name="ionMap">The ion map.</param>
        private IEnumerable<ProteoformResultInfo> GetProteoformResultSummaryAux(string sql, Dictionary<int, ICollection<IMatchingIon>> ionMap)
        {
            // Builds one ProteoformResultInfo per run of consecutive rows with the same proteoform
            // id; each row adds one ScoreSummary for its score type.
            var isoforResults = new List<ProteoformResultInfo>();
            var currentProteoformId = -1;
            ProteoformResultInfo currentProteoformInfo = null;

            // ProteoformId = 0, GlobalQValue = 1, ResultSetId = 2, ScoreTypeId = 3, MinResultValue = 4, StartIndex = 5, EndIndex = 6, Sequence = 7, HashCode = 8, NTerminalModificationId = 9,
            // CTerminalModificationId = 10, TheoreticalMonoisotopicMass = 12, ObservedMonoisotopicMass = 13, DataFileId = 14, DataFileName = 15, DataFilePath = 16, ProteoformRecordNum = 17,
            // MaxResultValue = 18, LocalHitQValue = 19, BestHitId = 20
            foreach (var resultRow in RunRawSQL(sql))
            {
                var proteoformId = resultRow[0].GetSafe(0);
                if (proteoformId != currentProteoformId)
                {
                    currentProteoformId = proteoformId;
                    // Column 11 is not read: depending on the query it holds the hit id or the
                    // chemical proteoform id, so the hit id is read from BestHitId in column 20.
                    currentProteoformInfo = new ProteoformResultInfo
                    {
                        ProteoformId = resultRow[0].GetSafe(0),
                        GlobalQValue = resultRow[1].GetSafe(0.0),
                        Scores = new List<ScoreSummary>(),
                        StartIndex = resultRow[5].GetSafe(0),
                        EndIndex = resultRow[6].GetSafe(0),
                        Sequence = resultRow[7]?.ToString(),
                        HashCode = resultRow[8].GetSafeString(),
                        NTerminalModificationId = resultRow[9].GetSafeNullable<int>(),
                        CTerminalModificationId = resultRow[10].GetSafeNullable<int>(),
                        HitId = resultRow[20].GetSafe(0),
                        TheoreticalMonoisotopicMass = resultRow[12].GetSafe(0.0),
                        ObservedMonoisotopicMass = resultRow[13].GetSafeNullable<double>(),
                        DataFileId = resultRow[14].GetSafe(0),
                        DataFileName = resultRow[15]?.ToString(),
                        DataFilePath = resultRow[16]?.ToString(),
                        ProteoformRecordNum = resultRow[17].GetSafe(0)
                    };

                    // Proteoforms whose hit has no ions keep MatchingFragmentIons unset.
                    if (ionMap.ContainsKey(currentProteoformInfo.HitId))
                    {
                        // The ObservableCollection constructor copies the map's list into a new
                        // collection.
                        currentProteoformInfo.MatchingFragmentIons = new System.Collections.ObjectModel.ObservableCollection<IMatchingIon>(ionMap[currentProteoformInfo.HitId]);
                    }

                    // Nullable arithmetic: a theoretical 10000.5 and an observed 10000.0 give 0.5
                    // Da, and a null observed mass gives null.
                    currentProteoformInfo.MassDifferenceDaltons = currentProteoformInfo.TheoreticalMonoisotopicMass - currentProteoformInfo.ObservedMonoisotopicMass;
                    // HasPrecursor records whether an observed precursor mass was present.
                    currentProteoformInfo.HasPrecursor = currentProteoformInfo.ObservedMonoisotopicMass != null;

                    isoforResults.Add(currentProteoformInfo);
                }

                resultRow[2].GetSafe(0);
                var scoreTypeId = resultRow[3].GetSafe(0);

                // Collects the visible score types of all cached result sets; GetResultSets is
                // cached, so this repeats only in-memory work for each row.
                var visibleScoreTypesResultSet = new HashSet<IScoreType>();
                foreach (var resultSet in GetResultSets())
                {
                    for (var idx = 0; idx < resultSet.ScoreTypes.Count; idx++)
                    {
                        if (resultSet.ScoreVisibilityFlags[idx])
                        {
                            visibleScoreTypesResultSet.Add(resultSet.ScoreTypes[idx]);
                        }
                    }
                }

                // The row's score type must be among these visible types; the HashSet drops
                // repeats that compare equal, and SingleOrDefault throws when distinct entries
                // share the id.
                var scoreType = visibleScoreTypesResultSet.SingleOrDefault(x => x.Id == scoreTypeId);
                // Picks the minimum column for LowerIsBetter and the maximum (column 18)
                // otherwise, so each stored value is the best of its group.
                currentProteoformInfo.Scores.Add(new ScoreSummary
                {
                    ScoreType = scoreType,
                    Value = scoreType.ScoreDirection == ScoreDirection.LowerIsBetter ? resultRow[4].GetSafe(0.0) : resultRow[18].GetSafe(0.0)
                });
            }

            // Proteoforms keep the order in which their first row arrived from the query.
            return isoforResults;
        }

        /// <summary>
        /// Gets the fragment ion map.
        /// </summary>
        /// <param name="isoformId">The isoform identifier.</param>
        private Dictionary<int, ICollection<IMatchingIon>> GetFragmentIonMap(int isoformId)
        {
            // Keys are hit ids from column 0, so the map holds one ion list per hit of any
            // biological proteoform of the isoform.
            var map = new Dictionary<int, ICollection<IMatchingIon>>();

            var ionTypes = CoreInformationProvider.GetIonTypes().ToDictionary(x => x.Id);
            // Joins through the chemical proteoform so ions of every hit on the isoform are
            // returned; ordering by hit id first keeps each hit's ions together, sorted by ion
            // type and cleavage site.
            var sqlIon = string.Format(@"
select ion.HitId,
  ion.IonTypeId,
  ion.ObservedMz,
  ion.TheoreticalMz,
  ion.Charge,
  ion.IonNumber,
  ion.CleavageSiteIndex 
from BiologicalProteoform bio
inner join Hit h on h.ChemicalProteoformId = bio.ChemicalProteoformId
inner join MatchingIon ion on ion.HitId = h.Id
where bio.IsoformId = {0}
order by ion.HitId, ion.IonTypeId, ion.CleavageSiteIndex;", isoformId);

            // HitId = 0, IonTypeId = 1, ObservedMz = 2, TheoreticalMz = 3, Charge = 4, IonNumber = 5, CleavageSiteIndex = 6
            foreach (IList<object> resultRow in RunRawSQL(sqlIon))
            {
                var hitId = resultRow[0].GetSafe(0);
                // The same lookup rule for this column applies as in GetFragmentIonMapByHit.
                var ionTypeName = resultRow[1] as string;
                // A hit's list is created when its first ion row appears, so hits without ions
                // have no key.
                if (!map.ContainsKey(hitId)) { map.Add(hitId, new List<IMatchingIon>()); }

                map[hitId]
                    .Add(new MatchingIon(ionTypeName, resultRow[2].GetSafe(0.0), resultRow[3].GetSafe(0.0), resultRow[4].GetSafe(0), resultRow[5].GetSafe(0), resultRow[6].GetSafe(0), false, null)
                    {
                        IonType = ionTypes[ionTypeName]
                    });
            }

            return map;
        }

        /// <summary>
        /// Creates the where clause.
        /// </summary>
        /// <param name="dataFileIds">The data file filter identifier collection.</param>
        /// <param name="resultSetIds">The result set filter identifier collection.</param>
        /// <param name="falseDiscoveryRateCutoff">The false discovery rate cutoff.</param>
        private List<string> CreateWhereClause(ICollection<int> dataFileIds, ICollection<int> resultSetIds, double? falseDiscoveryRateCutoff)
        {
            // Each entry is one condition without a leading AND; callers join them and decide
            // whether to prefix them. For example, cutoff 0.01, data files {3, 5} and result sets
            // {1} give "q.GlobalQvalue <= 0.01", "h.DataFileId IN (3,5)" and "h.ResultSetId IN
            // (1)".
            var whereClauseList = new List<string>();
            // The cutoff condition names the alias q, so it fits only queries that join a
            // confidence table as q; passing null leaves it out.
            if (falseDiscoveryRateCutoff != null)
            {
                // Invariant culture keeps "." as the decimal separator whatever the current
                // culture is.
                whereClauseList.Add("q.GlobalQvalue <= " + falseDiscoveryRateCutoff.Value.ToString(CultureInfo.InvariantCulture));
            }

            // A null or empty id collection adds no condition, which means no filtering on that
            // column.
            if (dataFileIds != null && dataFileIds.Count > 0)
            {
                whereClauseList.Add($"h.DataFileId IN ({string.Join(",", dataFileIds)})");
            }

            if (resultSetIds != null && resultSetIds.Count > 0)
            {
                whereClauseList.Add($"h.ResultSetId IN ({string.Join(",", resultSetIds)})");
            }

            return whereClauseList;
        }

        /// <summary>
        /// Runs the raw SQL.
        /// </summary>
        /// <param name="rawSqlQuery">The raw SQL query.</param>
        public IList<IList<object>> RunRawSQL(string rawSqlQuery)
        {
            // ToList reads all rows while the repository is open, so callers can enumerate them
            // after it is disposed.
            using (var rep = GetResultRepository())
            {
                return rep.RunRawSQL(rawSqlQuery).ToList();
            }
        }

        /// <summary>
        /// Runs the raw SQL single result.
        /// </summary>
        /// <param name="rawSqlQuery">The raw SQL query.</param>
        public object RunRawSQLSingleResult(string rawSqlQuery)
        {
            using (var rep = GetResultRepository())
            {
                // Returns the repository's single value as an object; callers cast it, as
                // HasFalseDiscoveryEstimates does.
                return rep.RunRawSQLSingleResult(rawSqlQuery);
            }
        }
    }
}
