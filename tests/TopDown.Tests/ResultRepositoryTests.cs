/*
 * Tests the SQLite result repository end to end. Score types, result sets, data files and metadata
 * are written to a new report, then read back after reopening with
 * SQLiteResultRepositoryFactory.Open. Other tests cover Open's version handling. An older schema
 * is upgraded once and reports a progress message, and a report whose stored version is newer is
 * refused. A further test checks that a repository can commit again after starting a new
 * transaction. Each test instance works in its own temp folder, deleted by Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TopDown.Database.ResultDataSet;
using TopDown.InstrumentData;
using TopDown.Reporting;
using TopDown.ResultReport;
using TopDown.Results;
using Xunit;

namespace TopDown.Tests
{
    public class ResultRepositoryTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "tdreport-nh-" + Guid.NewGuid().ToString("N"));

        public ResultRepositoryTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        [Fact]
        public void CreatedReportIsReopenedAndReadBackAsTheViewerQueriesIt()
        {
            var path = Path.Combine(_folder, "test.tdReport");

            // A lower-is-better score type. Its keyword "PScore" is what the read-back assertion
            // checks.
            var scoreType = new ScoreType("P-score", "Poisson score", "PScore", "0.00E+00", 1e-4, 1e-10, true, ScoreDirection.LowerIsBetter);
            var resultSet = new ResultSet("Absolute mass", true, new List<IHitHash>(), new List<IHitHash>(), true,
                new List<IScoreType> { scoreType }, 0, 0, new List<bool> { true })
            {
                Parameters = new List<IResultParameter>()
            };
            var dataFile = DataFile.Create("run1", Path.Combine(_folder, "run1.raw"), null);
            dataFile.CreateAndAddScanHeader(1, 0.5);
            dataFile.CreateAndAddScanHeader(2, 0.75);

            var factory = SQLiteResultRepositoryFactory.Create("project", path);
            using (var repository = factory.GetResultRepository(true))
            {
                repository.BulkInsertScoreType(scoreType);
                // The set is stored with no hits and no decoy scores, only its one score type.
                repository.BulkInsertResultSet(resultSet, Array.Empty<IMinimalHitWrapper>(), new IScoreType[] { scoreType }, Array.Empty<IDecoyScore>());
                repository.BulkInsertDataFile(dataFile);
                // All writes are committed before the repository is disposed and the file
                // reopened.
                repository.Commit();
            }

            var reopened = SQLiteResultRepositoryFactory.Open(path);
            IResultSetSummary[] resultSets;
            DataFile[] dataFiles;
            using (var repository = reopened.GetResultRepository())
            {
                resultSets = repository.GetResultSets().ToArray();
                // Data files are ordered by name and scan indices sorted, so the assertions do not
                // rest on read order.
                dataFiles = repository.GetDataFiles().OrderBy(x => x.Name).ToArray();
            }

            var set = Assert.Single(resultSets);
            Assert.Equal("Absolute mass", set.Name);
            Assert.Equal("PScore", Assert.Single(set.ScoreTypes).Keyword);
            var file = Assert.Single(dataFiles);
            Assert.Equal("run1", file.Name);
            // Both scan headers added before the insert (indices 1 and 2) come back with the data
            // file.
            Assert.Equal(new[] { 1, 2 }, file.ScanHeaders.Select(h => h.ScanIndex).OrderBy(i => i));
        }

        [Fact]
        public void OlderReportIsUpgradedOnceOnOpenAndThenOpensAsCurrent()
        {
            var path = Path.Combine(_folder, "older.tdReport");
            // the reporting loader's schema carries no result-repository version, so Open takes it as 0.0.9
            new SQLiteReportingDatabaseAdmin(path).CreateDatabase(overwrite: true);
            var messages = new List<string>();

            // The first Open upgrades the file and reports through messages.Add. The second Open
            // must find the version already current and add nothing, so exactly one message is
            // expected.
            SQLiteResultRepositoryFactory.Open(path, messages.Add);
            var reopened = SQLiteResultRepositoryFactory.Open(path, messages.Add);

            Assert.Equal(new[] { "Upgrading to version 1.0.7" }, messages);
            using var repository = reopened.GetResultRepository();
            // After the upgrade the stored "version" metadata reads 1.0.7.
            Assert.Equal("1.0.7", repository.GetMetadata("version"));
        }

        [Fact]
        public void RepositoryCommitsAgainAfterANewTransaction()
        {
            var path = Path.Combine(_folder, "twice.tdReport");
            using (var repository = SQLiteResultRepositoryFactory.Create("project", path).GetResultRepository(true))
            {
                repository.SaveMetadata("first", "1");
                repository.Commit();
                // After Commit a new transaction is started before the next write. Reading
                // "second" back proves that write reached the file.
                repository.CreateTransaction();
                repository.SaveMetadata("second", "2");
                repository.Commit();
            }

            using var reopened = SQLiteResultRepositoryFactory.Open(path).GetResultRepository();
            Assert.Equal("2", reopened.GetMetadata("second"));
        }

        [Fact]
        public void ReportWrittenByANewerVersionIsRefusedOnOpen()
        {
            var path = Path.Combine(_folder, "newer.tdReport");
            var factory = SQLiteResultRepositoryFactory.Create("project", path);
            using (var repository = factory.GetResultRepository(true))
            {
                // Storing version 1.1.0, above the 1.0.7 the upgrade test expects, makes the file
                // look newer than the code.
                repository.SaveMetadata("version", "1.1.0");
                repository.Commit();
            }

            // Open itself throws a plain Exception; no repository is requested.
            var error = Assert.Throws<Exception>(() => SQLiteResultRepositoryFactory.Open(path));
            Assert.Contains("newer version", error.Message);
        }
    }
}
