/*
 * Builds a small search results file with a known mix of forward and decoy hits, runs it through
 * the PufDb result-set generator, the FDR calculator and the SQLite reporting loader, then checks
 * the report by counting rows. Each test gets its own temporary folder. The constructor creates
 * its "in" subfolder, where the results file and its empty data file are written, and Dispose
 * removes the whole tree. Calls go in a fixed order: generator, then FdrCalculator, then loader,
 * because the loader takes the FDR results, the generator's data file paths and the generator
 * itself.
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
using TopDown.Search.PufDb;
using Xunit;

namespace TopDown.Tests
{
    public class PufDbReportTests : IDisposable
    {
        /// <summary>
        /// A GUID-named folder under the temp path, so repeated or parallel runs never share files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "pufdb-" + Guid.NewGuid().ToString("N"));

        public PufDbReportTests()
        {
            // The generator reads its inputs from "in", while the report and the generator's
            // second directory are the folder itself.
            Directory.CreateDirectory(Path.Combine(_folder, "in"));
        }

        public void Dispose()
        {
            // An IOException while deleting only leaves files behind; it is caught so cleanup does
            // not fail the test.
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        /// <summary>
        /// A search results (.pufdb) file made by the code's own admin: one data file, one search, and one target with
        /// one hit per given p-score (forward or decoy), each with its precursor, one fragment and one matched ion.
        /// </summary>
        private static void WritePufDb(string path, IEnumerable<(double PScore, bool IsDecoy)> hits)
        {
            // The schema must exist before the raw inserts below, so the admin creates it first at
            // the given path.
            new SQLitePufDbDatabaseAdmin(path).CreateDatabase();
            // the data file the results came from must be found beside them (its content is not read here)
            File.WriteAllBytes(Path.Combine(Path.GetDirectoryName(path), "run1.raw"), Array.Empty<byte>());
            // The connection is disposed when the method returns.
            using var conn = new SQLiteConnection(path);
            conn.Execute("insert into DataFile (Id, Name, FilePath) values (1, 'run1.raw', ?)", Path.Combine(Path.GetDirectoryName(path), "run1.raw"));
            conn.Execute("insert into Search (Id, Name) values (1, 'Absolute Mass')");
            // n counts from 1 and is the Id of every row for the n-th hit, so each hit has its own
            // target, precursor, fragment set, entry, isoform and proteoforms, all joined by equal
            // ids.
            var n = 0;
            foreach (var (pScore, isDecoy) in hits)
            {
                n++;
                // Scan numbers are stored as text: target n has precursor scan 10n and fragment
                // scan 10n+1, for example 20 and 21 for the second hit.
                conn.Execute("insert into Target (Id, DataFileId, Mz, PrecursorScanNumbers) values (?, 1, 800.5, ?)", n, (10 * n).ToString());
                conn.Execute("insert into Precursor (Id, TargetId, Mass, Intensity, Score, MassType) values (?, ?, 8000.1, 1e6, 1, 0)", n, n);
                conn.Execute("insert into FragmentSet (Id, TargetId, FragmentationMethodId, ScanNumbers) values (?, ?, 'HCD', ?)", n, n, (10 * n + 1).ToString());
                conn.Execute("insert into Fragment (Id, FragmentSetId, Mass, Intensity, Score, MassType) values (?, ?, 500.25, 1e5, 1, 0)", n, n);
                conn.Execute("insert into FragmentChargeState (FragmentId, Charge, Intensity) values (?, 1, 1e5)", n);
                conn.Execute("insert into SearchInstance (Id, TargetId, SearchId) values (?, ?, 1)", n, n);
                // Decoys get prefix D and forwards P, then n padded to five digits, so a decoy
                // third hit is D00003; with one entry per hit the generator sees one distinct
                // accession per hit.
                var accession = (isDecoy ? "D" : "P") + n.ToString("00000");
                conn.Execute("insert into Entry (Id, AccessionNumber, Description, TaxonId) values (?, ?, 'protein', 9606)", n, accession);
                conn.Execute("insert into Isoform (Id, EntryId, AccessionNumber, Description, Sequence) values (?, ?, ?, 'isoform', 'PEPTIDEK')", n, n, accession + "-1");
                conn.Execute("insert into ChemicalProteoform (Id, Sequence, MonoisotopicMass, AverageMass, ModificationHash) values (?, 'PEPTIDEK', 927.45, 928.0, '')", n);
                conn.Execute("insert into BiologicalProteoform (Id, ChemicalProteoformId, IsoformId, StartIndex, EndIndex) values (?, ?, ?, 0, 7)", n, n, n);
                // The p-score is written as ProbabilityScore and ten times it as
                // ExpectedValueScore; IsDecoy is written as 1 or 0.
                conn.Execute("insert into Hit (Id, SearchInstanceId, ChemicalProteoformId, MatchingPrecursorId, IsDecoy, MatchedTheoreticalFragmentsCount, ProbabilityScore, EmpiricalPScore, ExpectedValueScore, ProteoformLevel, CScore) values (?, ?, ?, ?, ?, 5, ?, 0, ?, 0, 50)",
                    n, n, n, n, isDecoy ? 1 : 0, pScore, pScore * 10);
                // Each hit has one matched theoretical ion, b4, observed as fragment n; in the
                // report these rows become MatchingIon rows.
                conn.Execute("insert into MatchedTheoreticalFragment (Id, HitId, IonTypeId, CleavageSiteIndex, IonNumber, Name, TheoreticalMass) values (?, ?, 'B', 3, 4, 'b4', 500.24)", n, n);
                conn.Execute("insert into MatchedObservedFragment (MatchedTheoreticalFragmentId, MatchingFragmentId, Mass, IsDeltaM) values (?, ?, 500.25, 0)", n, n);
            }
        }

        [Fact]
        public async Task PufDbGenerator_FdrAndReportingLoader_WriteHitsWithConfidencesIntoAReport()
        {
            // Four forwards and three decoys; ranked by p-score, the best decoy (1e-6) falls
            // between the second and third forward.
            WritePufDb(Path.Combine(_folder, "in", "run1.pufdb"), new[] { (1e-12, false), (1e-9, false), (1e-5, false), (1e-2, false), (1e-6, true), (1e-3, true), (0.5, true) });
            var reportPath = Path.Combine(_folder, "out.tdReport");
            // The report file must exist before the generator and loader write to it.
            new SQLiteReportingDatabaseAdmin(reportPath).CreateDatabase();

            // A MaxDegreeOfParallelism of one keeps the generator's work on a single thread.
            var generator = new PufDbResultSetGenerator(new DirectoryInfo(Path.Combine(_folder, "in")), new DirectoryInfo(_folder), new ParallelOptions { MaxDegreeOfParallelism = 1 }, 1);
            // every entry of the file, decoys included
            Assert.Equal(7, (await generator.GetAllEntryAccessions(CancellationToken.None, null)).Distinct().Count());

            // Hits are split by their IsDecoy flag into the forward and decoy lists of one result
            // set, which takes the search's name.
            var output = await generator.Generate(null, null, reportPath, CancellationToken.None, null);
            var resultSet = Assert.Single(output.ResultSets);
            Assert.Equal("Absolute Mass", resultSet.Name);
            Assert.Equal(4, resultSet.ForwardHits.Count);
            Assert.Equal(3, resultSet.DecoyHits.Count);
            Assert.Single(output.DataFilePaths);

            // With 0.6 as the cutoff only the two forwards at q-value 0.5 are kept; the third
            // forward's 2/3 is already above it.
            var fdr = new FdrCalculator(new EmpiricalQValueCalculator(), HitAggregateType.Max)
                .CalculateFdr(output, false, 0.6, CancellationToken.None, null).ToList();
            // -log10 p of the forwards: 12, 9, 5, 2 against decoys 6, 3, 0.3: the q-values are 0.5, 0.5, 2/3, 0.75
            Assert.Equal(2, fdr.Single().Wrappers.Count);

            using (var loader = new SQLiteReportingLoader(reportPath))
            {
                // The reader factory returns null for every path, and the assertions below look
                // only at rows taken from the results themselves.
                await loader.LoadFdrResults(fdr, output.DataFilePaths, path => Task.FromResult<TopDown.SpectralProcessing.IInstrumentDataFileReader>(null), null, null, null, generator, false);
                // The rows are committed before the loader is disposed and the file is reopened on
                // a new connection.
                loader.Commit();
            }

            using var conn = new SQLiteConnection(reportPath);
            Assert.Equal(1, conn.ExecuteScalar<int>("select count(*) from ResultSet"));
            // Only the two kept forwards, with one matched ion each, are written as hits, while
            // all three decoys are written.
            Assert.Equal(2, conn.ExecuteScalar<int>("select count(*) from Hit"));
            Assert.Equal(3, conn.ExecuteScalar<int>("select count(*) from DecoyHit"));
            Assert.Equal(2, conn.ExecuteScalar<int>("select count(*) from MatchingIon"));
            // A maximum global q-value of 0.5 shows that no hit above the cutoff reached the
            // report.
            Assert.Equal(0.5, conn.ExecuteScalar<double>("select max(GlobalQValue) from GlobalQualitativeConfidence"), 10);
            Assert.Equal(1, conn.ExecuteScalar<int>("select count(*) from DataFile"));
        }

        [Fact]
        public async Task ReportingLoader_OpensTheHitsDataFileByItsFullPath()
        {
            // One forward and one decoy are enough for the loader to reach the data file.
            WritePufDb(Path.Combine(_folder, "in", "run1.pufdb"), new[] { (1e-12, false), (0.5, true) });
            var reportPath = Path.Combine(_folder, "out.tdReport");
            new SQLiteReportingDatabaseAdmin(reportPath).CreateDatabase();
            var generator = new PufDbResultSetGenerator(new DirectoryInfo(Path.Combine(_folder, "in")), new DirectoryInfo(_folder), new ParallelOptions { MaxDegreeOfParallelism = 1 }, 1);
            var output = await generator.Generate(null, null, reportPath, CancellationToken.None, null);
            // A cutoff of 1 is loose enough that the forward hit is kept and passed to the loader.
            var fdr = new FdrCalculator(new EmpiricalQValueCalculator(), HitAggregateType.Max).CalculateFdr(output, false, 1, CancellationToken.None, null).ToList();

            // Collects every path given to the reader factory, in call order.
            var opened = new List<string>();
            using (var loader = new SQLiteReportingLoader(reportPath))
            {
                // Nothing is committed here; only the calls made to the reader factory are
                // checked.
                await loader.LoadFdrResults(fdr, output.DataFilePaths, path => { opened.Add(path); return Task.FromResult<TopDown.SpectralProcessing.IInstrumentDataFileReader>(null); }, null, null, null, generator, false);
            }

            // once for the data file's row, once for the hit
            Assert.Equal(new[] { Path.Combine(_folder, "in", "run1.raw"), Path.Combine(_folder, "in", "run1.raw") }, opened);
        }
    }
}
