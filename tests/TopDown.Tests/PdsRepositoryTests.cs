/*
 * Exercises the SQLite-backed project store. A created project is reopened and its data file read
 * back. Hit queries run over rows inserted with raw SQL. A project whose stored version metadata
 * is newer is refused on open. Each test works in a fresh temp folder made by the constructor and
 * removed in Dispose. Writes go through a repository fetched with true and are committed before
 * that repository is disposed or queried.
 */
using System;
using System.IO;
using System.Linq;
using SQLite;
using TopDown.Database;
using TopDown.Database.SQLite;
using TopDown.InstrumentData;
using TopDown.Results;
using Xunit;

namespace TopDown.Tests
{
    public class PdsRepositoryTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "pds-nh-" + Guid.NewGuid().ToString("N"));

        public PdsRepositoryTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // An IOException while deleting is swallowed, so cleanup never fails a test.
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        [Fact]
        public void CreatedProjectIsReopenedAndItsDataFileReadBack()
        {
            var path = Path.Combine(_folder, "project.pds");
            var dataFile = DataFile.Create("run1", Path.Combine(_folder, "run1.raw"), null);
            // Two scan headers, with ScanIndex 1 and 2, read back sorted.
            dataFile.CreateAndAddScanHeader(1, 0.5);
            dataFile.CreateAndAddScanHeader(2, 0.75);

            var factory = SQLiteRepositoryFactory.Create("project", path);
            // The writing repository is disposed before Open, so the reopen starts from what was
            // committed.
            using (var repository = factory.GetDataRepository(true))
            {
                repository.BulkInsertDataFile(dataFile);
                repository.Commit();
            }

            var reopened = SQLiteRepositoryFactory.Open(path);
            DataFile[] dataFiles;
            using (var repository = reopened.GetDataRepository())
            {
                dataFiles = repository.GetDataFiles().ToArray();
            }

            var read = Assert.Single(dataFiles);
            Assert.Equal("run1", read.Name);
            Assert.Equal(new[] { 1, 2 }, read.ScanHeaders.Select(x => x.ScanIndex).OrderBy(x => x).ToArray());
        }

        [Fact]
        public void HitQueriesOfAProjectReadItsWholeNumberIdsAndTheTargetsGlobalQValue()
        {
            var path = Path.Combine(_folder, "hits.pds");
            var factory = SQLiteRepositoryFactory.Create("project", path);
            // Raw rows go in through a separate connection. The FragmentCoverage row points at
            // target 7 and precursor 5, and the Hit ties that coverage to proteoform 1.
            using (var conn = new SQLiteConnection(path))
            {
                conn.Execute("INSERT INTO ChemicalProteoform (Id, Sequence) VALUES (?, ?)", 1, "PEPTIDE");
                conn.Execute("INSERT INTO NeutralMass (Id) VALUES (?)", 5);
                conn.Execute("INSERT INTO FragmentCoverage (Id, TargetId, NTerminalIons, CTerminalIons, MatchingPrecursorId) VALUES (?, ?, ?, ?, ?)", 1, 7, 3, 4, 5);
                conn.Execute("INSERT INTO Hit (Id, FragmentCoverageId, ChemicalProteoformId, MassDifferenceDaltons, ProbabilityScore) VALUES (?, ?, ?, ?, ?)", 1, 1, 1, 0.0, 1e-5);
                // Entry 3, Isoform 4 and BiologicalProteoform 6 chain to proteoform 1, so
                // GetEntriesForProteoform(1) reaches taxon 9606.
                conn.Execute("INSERT INTO Entry (Id, AccessionNumber, TaxonId) VALUES (?, ?, ?)", 3, "P10001", 9606);
                conn.Execute("INSERT INTO Isoform (Id, EntryId) VALUES (?, ?)", 4, 3);
                conn.Execute("INSERT INTO BiologicalProteoform (Id, IsoformId, ChemicalProteoformId) VALUES (?, ?, ?)", 6, 4, 1);
            }

            using (var repository = (NHibernateDataRepository)factory.GetDataRepository(true))
            {
                // A hit-level result with ExternalId 7, the target id used above, carries the
                // global q-value 0.02 that the summaries must report.
                repository.BulkInsertQualitativeResults(new[] { new QualitativeResult { AggregationLevel = AggregationLevel.IndividualHit, ExternalId = 7, GlobalQvalue = 0.02 } });
                repository.Commit();

                Assert.Equal(0.02, repository.GetSearchHitSummary(1).GlobalQValue);
                Assert.Equal(0.02, Assert.Single(repository.GetTargetSearchSummaries(7).Hits).GlobalQValue);
                Assert.Equal(5, Assert.Single(repository.GetBestHits()).MatchingPrecursorId);
                Assert.Equal(9606, Assert.Single(repository.GetEntriesForProteoform(1)).TaxonId);
            }
        }

        [Fact]
        public void ProjectStampedByANewerVersionIsRefusedOnOpen()
        {
            var path = Path.Combine(_folder, "newer.pds");
            var factory = SQLiteRepositoryFactory.Create("project", path);
            using (var organization = factory.GetOrganizationRepository(true))
            {
                // The stored version is set to 9.0.0 so Open meets a version newer than its own.
                organization.SaveMetadata("version", "9.0.0");
                organization.Commit();
            }

            // Assert.Throws requires the exact Exception type, not a subclass.
            var error = Assert.Throws<Exception>(() => SQLiteRepositoryFactory.Open(path));
            Assert.Contains("newer version", error.Message);
        }
    }
}
