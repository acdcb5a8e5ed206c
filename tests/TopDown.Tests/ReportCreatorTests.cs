/*
 * Tests that the report creator turns a generator's result sets into a SQLite report file. Each
 * test reopens that file through the result-repository factory and checks what was stored. Every
 * test instance works in its own temp folder, which the constructor creates and Dispose deletes.
 * The CreateReport helper registers data file run1.raw first. It then runs the creator over the
 * given forward hits plus seven fixed decoys, so the decoy scores decide which forward hits pass
 * the 0.01 q-value cutoff. A last test covers the PDS generator finding a data file whose stored
 * path no longer exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TopDown.Database;
using TopDown.Database.ProteomicsDataSet;
using TopDown.Database.ResultDataSet;
using TopDown.Database.SQLite;
using TopDown.InstrumentData;
using TopDown.Proteomics;
using TopDown.Reporting;
using TopDown.ResultReport;
using TopDown.Results;
using Xunit;

namespace TopDown.Tests
{
    public class ReportCreatorTests : IDisposable
    {
        /// <summary>
        /// The folder name gets a fresh GUID for each instance, and xUnit builds one instance per
        /// test, so tests never share report files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "report-creator-" + Guid.NewGuid().ToString("N"));

        public ReportCreatorTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // Deletion is best effort. An IOException is swallowed, so cleanup cannot fail a test
            // that already passed.
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        /// <summary>
        /// Builds a hit spanning its whole sequence: EndIndex is the last position, 7 for the
        /// 8-residue PEPTIDEK. Its one score serves both as ScoreForDecoy and as the only entry of
        /// Scores. The default data file run1.raw is the one CreateReport registers.
        /// </summary>
        private static MinimalHit Hit(string accession, string sequence, bool isDecoy, double score, string dataFileName = "run1.raw") => new MinimalHit
        {
            Accession = accession,
            Sequence = sequence,
            IsoformSequence = sequence,
            EndIndex = sequence.Length - 1,
            ModificationHashCode = string.Empty,
            IsDecoy = isDecoy,
            ScoreForDecoy = score,
            Scores = new[] { score },
            DataFileName = dataFileName,
            MatchingFragmentIons = new List<IMatchingIon>(),
            AppliedSequenceFeatures = new List<IProteinFeature>()
        };

        // A report holding data file run1.raw, and a creator's run over one result set of the given
        // forward hits and seven decoys, with one score type per score the forward hits carry; no hit
        // names scans, so neither the file readers nor the averager and centroider are reached.
        private void CreateReport(string path, params IMinimalHit[] forwardHits)
        {
            // The data file is inserted and committed in its own repository session before the
            // creator runs.
            var factory = SQLiteResultRepositoryFactory.Create("project", path);
            var dataFile = DataFile.Create("run1.raw", Path.Combine(_folder, "run1.raw"), null);
            dataFile.CreateAndAddScanHeader(1, 0.5);
            using (var repository = factory.GetResultRepository(true))
            {
                repository.BulkInsertDataFile(dataFile);
                repository.Commit();
            }

            // One score type per position of the longest forward-hit Scores array. A one-score hit
            // gives the single type "-LOG P-score", and a five-score hit adds "Score 1" to "Score
            // 4". Max throws on an empty sequence, so the helper needs at least one forward hit.
            var scoreTypes = Enumerable.Range(0, forwardHits.Max(x => x.Scores.Length))
                .Select(i => (IScoreType)new ScoreType(i == 0 ? "-LOG P-score" : "Score " + i, "-LOG P-score", "negLog_pScore", "g4", 4, 100, false, ScoreDirection.HigherIsBetter)).ToList();
            var hits = new List<IMinimalHit>(forwardHits);
            // All seven decoys score between 1.0 and 3.0. Forward scores of 60 and 55 rank above
            // every decoy, while 1.8 falls between them.
            var decoyScores = new[] { 1.0, 1.5, 2.0, 2.5, 3.0, 1.2, 2.2 };
            // Decoy accessions are "DECOY_P2000" followed by the index 0 to 6, all on sequence
            // KEDITPEP.
            hits.AddRange(decoyScores.Select((x, i) => Hit("DECOY_P2000" + i, "KEDITPEP", true, x)));
            // The last argument holds one flag per score type, all set to true.
            var resultSet = new ResultSet("Absolute mass", true, new List<IHitHash>(), new List<IHitHash>(), false,
                scoreTypes, 0, 0, scoreTypes.Select(x => true).ToList())
            {
                Hits = hits,
                Parameters = new List<IResultParameter>()
            };
            // The output carries just this one result set and an empty list of data-file paths.
            var output = new ResultSetGeneratorOutput(new[] { resultSet }, Array.Empty<string>());

            // Runs the creator single-threaded with 0.01 as the cutoff, the same threshold the
            // tests later pass when reading generic results back.
            new ReportDatabaseCreator(null, null).CreateTopDownReport(factory, output, _ => null,
                new ParallelOptions { MaxDegreeOfParallelism = 1 }, 0.01, InMemoryCoreInformationProvider.CreateFromEmbedded());
        }

        [Fact]
        public void ReportCreatedFromGeneratorOutputKeepsTheForwardHitsThatPassTheCutoff()
        {
            var path = Path.Combine(_folder, "created.tdReport");
            CreateReport(path,
                Hit("P10001-1", "PEPTIDEK", false, 60),
                Hit("P10002-1", "ACDEFGHIK", false, 55),
                // scored among the decoys: its q-value is above the cutoff and it is left out
                Hit("P10003-1", "MKLVAGGR", false, 1.8));

            var reopened = SQLiteResultRepositoryFactory.Open(path);
            using (var repository = reopened.GetResultRepository())
            {
                var set = Assert.Single(repository.GetResultSets());
                Assert.Equal("Absolute mass", set.Name);
                // Identifiers are sorted before comparing, so the assertion does not depend on the
                // order the query returns.
                var proteoforms = repository.GetGenericResults(AggregationLevel.Proteoform, set.Id, 0.01).ToList();
                Assert.Equal(new[] { "P10001-1", "P10002-1" }, proteoforms.Select(x => x.Identifier).OrderBy(x => x).ToArray());
            }
        }

        [Fact]
        public void GenericResultsReportTheGlobalQValueOfTheirConfidence()
        {
            var path = Path.Combine(_folder, "generic.tdReport");
            CreateReport(path, Hit("P10001-1", "PEPTIDEK", false, 60));

            using (var repository = SQLiteResultRepositoryFactory.Open(path).GetResultRepository())
            {
                var set = Assert.Single(repository.GetResultSets());
                var result = Assert.Single(repository.GetGenericResults(AggregationLevel.Proteoform, set.Id, 0.01));
                // ScoreForDecoy reads back as the hit's 60. With every decoy at 3.0 or below, the
                // global q-value stays within 0 to 0.01.
                Assert.Equal(60, result.ScoreForDecoy);
                Assert.InRange(result.GlobalQValue, 0, 0.01);
            }
        }

        [Fact]
        public void ProteoformResultOfAHitWithFiveScoresAndNoIonsHasAnEmptyIonList()
        {
            var path = Path.Combine(_folder, "detail.tdReport");
            var hit = Hit("P10001-1", "PEPTIDEK", false, 60);
            // Replacing Scores after Hit makes CreateReport derive five score types, while
            // ScoreForDecoy stays 60.
            hit.Scores = new[] { 60.0, 1, 2, 3, 4 };
            CreateReport(path, hit);

            // GetProteoformResult is called on the concrete NHibernateResultRepository, hence the
            // cast. It throws InvalidCastException if the factory returns another type.
            using (var repository = (NHibernateResultRepository)SQLiteResultRepositoryFactory.Open(path).GetResultRepository())
            {
                var set = Assert.Single(repository.GetResultSets());
                // The HitId of the single generic result is the key for the detailed proteoform
                // lookup.
                var hitId = Assert.Single(repository.GetGenericResults(AggregationLevel.Proteoform, set.Id, 0.01)).HitId;
                var result = repository.GetProteoformResult(hitId);
                Assert.Equal(hitId, result.HitId);
                Assert.Empty(result.MatchingFragmentIons);
            }
        }

        [Fact]
        public void PassingHitOfAnUnregisteredDataFileStopsTheLoadAndNothingOfItIsStored()
        {
            var path = Path.Combine(_folder, "stopped.tdReport");

            // The hit would pass the cutoff but names other.raw, which CreateReport never
            // registers. Assert.Throws needs the exact type, so the creator must throw a plain
            // Exception.
            var error = Assert.Throws<Exception>(() => CreateReport(path, Hit("P10001-1", "PEPTIDEK", false, 60, "other.raw")));

            Assert.Contains("other.raw", error.Message);
            using (var repository = SQLiteResultRepositoryFactory.Open(path).GetResultRepository())
            {
                // The report file still opens after the failure, but it holds no result set.
                Assert.Empty(repository.GetResultSets());
            }
        }

        [Fact]
        public void PdsGeneratorFindsAMovedDataFileInItsFolderUnderTheOutputDirectory()
        {
            // Input holds the .pds project, and output is the directory the generator searches for
            // data files.
            var input = Directory.CreateDirectory(Path.Combine(_folder, "input"));
            var output = Directory.CreateDirectory(Path.Combine(_folder, "output"));
            // The stored path no longer exists; the raw file now sits in output/run1/run1.raw.
            var dataFile = DataFile.Create("run1.raw", Path.Combine(_folder, "gone", "run1.raw"), null);
            dataFile.CreateAndAddScanHeader(1, 0.5);
            var moved = Path.Combine(output.FullName, "run1", "run1.raw");
            Directory.CreateDirectory(Path.GetDirectoryName(moved));
            // Writes a small file so that a file exists at the moved location.
            File.WriteAllText(moved, "raw");

            var factory = SQLiteRepositoryFactory.Create("project", Path.Combine(input.FullName, "project.pds"));
            using (var repository = factory.GetDataRepository(true))
            {
                repository.BulkInsertDataFile(dataFile);
                repository.Commit();
            }

            var generator = new PdsResultSetGenerator(input, output, new ParallelOptions { MaxDegreeOfParallelism = 1 });
            var result = generator.Generate(null);

            // Only the moved file's full path comes back, not the stored one.
            Assert.Equal(new[] { moved }, result.DataFilePaths.ToArray());
            // A project holding only a data file yields no result sets.
            Assert.Empty(result.ResultSets);
        }
    }
}
