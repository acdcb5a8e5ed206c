/*
 * Exercises the SQLite report database. The admin creates the file and refuses to create it again
 * over an existing one, the loader writes metadata, parameters and FDR results, and an older
 * version stamp is upgraded. MakeOutput builds one in-memory result set with four forward hits,
 * four decoy hits and two score types, and the FDR calculator turns it into the results the loader
 * writes. Each test works in its own temporary folder, which is deleted on Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SQLite;
using TopDown.Reporting;
using TopDown.Reporting.Statistics;
using TopDown.ResultReport;
using Xunit;

namespace TopDown.Tests
{
    public class ReportingDatabaseTests : IDisposable
    {
        /// <summary>
        /// A GUID-named folder under the temp path, so runs never share report files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "tdreport-" + Guid.NewGuid().ToString("N"));

        public ReportingDatabaseTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        /// <summary>
        /// Minimal hit key: ScoreForDecoy is the value forwards and decoys are ranked by, and the
        /// four ids place the hit at the chemical proteoform, biological proteoform, isoform and
        /// entry levels; 4 decoys times 4 levels gives the 16 decoy scores asserted below.
        /// </summary>
        private record TestHitHash(double ScoreForDecoy, int ChemicalProteoformId, int BiologicalProteoformId, int IsoformId, int EntryId,
            bool IsCharacterized, string DataFileName, string ResultFileName, int HitId) : IHitHash;

        /// <summary>
        /// A parameters stub whose one parameter, PrecursorTolerance, must show up in
        /// ResultParameter under that name.
        /// </summary>
        private class SearchParameters : ParametersBase
        {
            public SearchParameters()
            {
                Name = "Search";
                SetParameter("PrecursorTolerance", "10 ppm");
            }

            public override void EnsureDefaultValues()
            {
            }
        }

        private static IResultSetGeneratorOutput MakeOutput()
        {
            // Two score types: a p-score where lower is better, and its negative log where higher
            // is better.
            var scoreTypes = new List<IScoreType>
            {
                new ScoreType("P-score", "P-score", "test_pScore", "g2", 1e-4, 1e-10, true, ScoreDirection.LowerIsBetter),
                new ScoreType("-LOG P-score", "-LOG P-score", "test_negLog_pScore", "g2", 4, 10, false, ScoreDirection.HigherIsBetter),
            };
            var id = 1;
            // id++ inside the selector numbers the hits in turn, forwards 1 to 4 and then decoys 5
            // to 8, so no two hits share an id at any level.
            var forwards = new[] { 10.0, 8, 6, 4 }.Select(s => (IHitHash)new TestHitHash(s, id, id, id, id++, true, "a.raw", "a.pufdb", id)).ToList();
            // Decoy scores 7, 5, 3 and 1 interleave with the forward scores 10, 8, 6 and 4.
            var decoys = new[] { 7.0, 5, 3, 1 }.Select(s => (IHitHash)new TestHitHash(s, id, id, id, id++, true, "a.raw", "a.pufdb", id)).ToList();
            var resultSet = new ResultSet("Search A", true, forwards, decoys, true, scoreTypes, 1, 1, new List<bool> { true, true })
            {
                Parameters = new List<IResultParameter> { new ResultParameter("Search", "Search A", "Tolerance", "10 ppm") },
            };
            // The output has no data file paths.
            return new ResultSetGeneratorOutput(new[] { resultSet }, Array.Empty<string>());
        }

        [Fact]
        public async Task ReportingLoader_WritesMetadataParametersAndFdrResultsIntoACreatedReport()
        {
            var path = Path.Combine(_folder, "a.tdReport");
            new SQLiteReportingDatabaseAdmin(path).CreateDatabase();

            // The FDR results are computed with a 0.45 cutoff before their hit lists are emptied
            // below.
            var fdr = new FdrCalculator(new EmpiricalQValueCalculator(), HitAggregateType.Max)
                .CalculateFdr(MakeOutput(), false, 0.45, CancellationToken.None, null).ToList();
            // only the decoy side is written here (no hits kept and no decoy hits): the result set, its score types and decoy scores
            foreach (var result in fdr)
            {
                result.Wrappers = new List<IMinimalHitWrapper>();
                result.DecoyWrappers = new List<IMinimalHitWrapper>();
            }

            using (var loader = new SQLiteReportingLoader(path))
            {
                loader.LoadMetadata("Creator", "test");
                loader.LoadParameters(new SearchParameters());
                // With no hits or decoys left to write, an empty data file list and null readers
                // and generator are enough for this call.
                await loader.LoadFdrResults(fdr, Array.Empty<string>(), null, null, null, null, null, false);
                loader.Commit();
            }

            using var conn = new SQLiteConnection(path);
            // A created report is stamped 1.7 under the admin's version key.
            Assert.Equal("1.7", conn.ExecuteScalar<string>("select Value from DbMetadata where MetadataKey = ?", SQLiteReportingDatabaseAdmin.VersionKeyStatic));
            Assert.Equal("Search A", conn.ExecuteScalar<string>("select Name from ResultSet"));
            Assert.Equal(2, conn.ExecuteScalar<int>("select count(*) from ScoreType"));
            Assert.Equal(2, conn.ExecuteScalar<int>("select count(*) from ResultSetToScoreType"));
            // one decoy score per decoy and aggregation level
            Assert.Equal(16, conn.ExecuteScalar<int>("select count(*) from DecoyScore"));
            // Metadata entries, the parameters object and the result set's own parameters all end
            // up as ResultParameter rows, looked up here by name.
            Assert.Equal("test", conn.ExecuteScalar<string>("select Value from ResultParameter where Name = 'Creator'"));
            Assert.Equal("10 ppm", conn.ExecuteScalar<string>("select Value from ResultParameter where Name = 'PrecursorTolerance'"));
            Assert.Equal("10 ppm", conn.ExecuteScalar<string>("select Value from ResultParameter where Name = 'Tolerance'"));
        }

        [Fact]
        public void ReportingAdmin_RefusesToOverwriteAndUpgradesAnOlderFile()
        {
            var path = Path.Combine(_folder, "b.tdReport");
            var admin = new SQLiteReportingDatabaseAdmin(path);
            admin.CreateDatabase();

            // A second CreateDatabase on the existing file throws TopDownException and does not
            // replace the file.
            Assert.Throws<TopDownException>(() => admin.CreateDatabase());

            using (var conn = new SQLiteConnection(path))
            {
                // Stamping the file 1.5 while Modification is empty lets the upgrade's refill be
                // seen afterwards.
                conn.Execute("update DbMetadata set Value = '1.5' where MetadataKey = ?", SQLiteReportingDatabaseAdmin.VersionKeyStatic);
                Assert.Equal(0, conn.ExecuteScalar<int>("select count(*) from Modification"));
            }

            admin.UpdateIfNeeded();

            using (var conn = new SQLiteConnection(path))
            {
                Assert.Equal("1.7", conn.ExecuteScalar<string>("select Value from DbMetadata where MetadataKey = ?", SQLiteReportingDatabaseAdmin.VersionKeyStatic));
                // below 1.6 the element, isotope and modification tables are refilled from the embedded core information
                Assert.True(conn.ExecuteScalar<int>("select count(*) from Element") > 0);
                Assert.True(conn.ExecuteScalar<int>("select count(*) from Modification") > 0);
            }
        }
    }
}
