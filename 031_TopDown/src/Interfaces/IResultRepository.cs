/*
 * Declares what the program reads from and writes to a result file: key-value metadata, bulk
 * inserts of the searched data and scored results, summary and FDR queries, and raw SQL; as an
 * IUnitOfWork, the inserts belong to its transaction.
 */
using System.Collections.Generic;
using TopDown.InstrumentData;
using TopDown.Proteomics;
using TopDown.Reporting;
using TopDown.ResultReport;
using TopDown.Results;
using TopDown.SpectralProcessing;

namespace TopDown.Interfaces
{
    /// <summary>
    /// Reads and writes the content of a result (.tdReport) file
    /// </summary>
    public interface IResultRepository : IUnitOfWork
    {
        void LoadEnum<T>();

        string GetMetadata(string key);

        /// <summary>
        /// Metadata can be tied to a row of another table, named by table and externalId;
        /// SaveMetadata takes these too, with an empty table name and id 0 as defaults.
        /// </summary>
        string GetMetadata(string key, string table, int externalId);

        void SaveMetadata(string key, string value, string table = "", int externalId = 0);

        void BulkInsertDataFile(DataFile dataFile);

        void BulkInsertSpectrum(Spectrum spectrum);

        void BulkInsertScoreType(IScoreType scoreType);

        void BulkInsertResultSet(IResultSet resultSet, IEnumerable<IMinimalHitWrapper> wrappers, IScoreType[] scoreTypes, IEnumerable<IDecoyScore> decoyScores);

        void BulkInsertChemicalProteoform(ChemicalProteoform proteoform);

        ICollection<DataFile> GetDataFiles();

        IEnumerable<ProjectCategory> GetProjectCategories();

        IEnumerable<IResultSetSummary> GetResultSets();

        Spectrum GetSpectrum(int spectrumId);

        IEnumerable<ISpectrumSummary> GetSpectra(int hitId);

        IEnumerable<GenericResultInfo> GetGenericResults(AggregationLevel aggregationLevel, int searchId, double fdrCutoff);

        FalseDiscoveryRateData GetFalseDiscoveryRateData(AggregationLevel aggregationLevel, int searchId);

        IEnumerable<IList<object>> RunRawSQL(string rawSqlQuery);

        /// <summary>
        /// Returns a single value, where RunRawSQL returns rows, each row a list of column values.
        /// </summary>
        object RunRawSQLSingleResult(string rawSqlQuery);
    }
}
