/*
 * Declares the reads and bulk inserts of a project file's processed data. Every insert except the
 * data file one takes the id of the processing run it belongs to, and as an IUnitOfWork the
 * inserts fall under the repository's transaction.
 */
using System.Collections.Generic;
using TopDown.InstrumentData;
using TopDown.Results;

namespace TopDown.Interfaces
{
    /// <summary>
    /// Reads and writes the processed data (targets, spectra, masses, analyses) of a project (.pds) file
    /// </summary>
    public interface IProteomicsDataSetRepository : IUnitOfWork
    {
        void BulkInsertDataFile(DataFile dataFile);

        void BulkInsertSpectrum(int processingRunId, Spectrum spectrum);

        void BulkInsertNeutralMass(int processingRunId, NeutralMass neutralMass);

        IEnumerable<DataFile> GetDataFiles();

        DataFile GetDataFile(int dataFileId);

        IEnumerable<IList<object>> RunRawSQL(string rawSqlQuery);

        /// <summary>
        /// includeScanData chooses whether the targets come back with their scan data.
        /// </summary>
        IEnumerable<Target> GetTargetsForDataFile(int dataFileId, bool includeScanData);

        void BulkInsertTarget(int processingRunId, Target target);

        void BulkInsertAnalysis(int processingRunId, ICollection<FragmentCoverage> fragmentCoverages);
    }
}
