using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TopDown.Database.ProteomicsDataSet;
using TopDown.Database.SQLite;
using TopDown.InstrumentData;
using Xunit;

namespace TopDown.Tests
{
    public class ReportCreatorTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "report-creator-" + Guid.NewGuid().ToString("N"));

        public ReportCreatorTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        [Fact]
        public void PdsGeneratorFindsAMovedDataFileInItsFolderUnderTheOutputDirectory()
        {
            var input = Directory.CreateDirectory(Path.Combine(_folder, "input"));
            var output = Directory.CreateDirectory(Path.Combine(_folder, "output"));
            // The stored path no longer exists; the raw file now sits in output/run1/run1.raw.
            var dataFile = DataFile.Create("run1.raw", Path.Combine(_folder, "gone", "run1.raw"), null);
            dataFile.CreateAndAddScanHeader(1, 0.5);
            var moved = Path.Combine(output.FullName, "run1", "run1.raw");
            Directory.CreateDirectory(Path.GetDirectoryName(moved));
            File.WriteAllText(moved, "raw");

            var factory = SQLiteRepositoryFactory.Create("project", Path.Combine(input.FullName, "project.pds"));
            using (var repository = factory.GetDataRepository(true))
            {
                repository.BulkInsertDataFile(dataFile);
                repository.Commit();
            }

            var generator = new PdsResultSetGenerator(input, output, new ParallelOptions { MaxDegreeOfParallelism = 1 });
            var result = generator.Generate(null);

            Assert.Equal(new[] { moved }, result.DataFilePaths.ToArray());
            Assert.Empty(result.ResultSets);
        }
    }
}
