using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TopDown.Database.ResultDataSet;
using TopDown.InstrumentData;
using TopDown.Reporting;
using TopDown.ResultReport;
using TopDown.Results;
using TopDown.Viewer.Shared.Providers;
using Xunit;

namespace TopDown.Viewer.Tests
{
    public class ResultDataSetProviderTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "tdreport-viewer-" + Guid.NewGuid().ToString("N"));

        public ResultDataSetProviderTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        private class Decoy : IDecoyScore
        {
            public Decoy(AggregationLevel level, double score) { AggregationLevel = level; Score = score; }
            public AggregationLevel AggregationLevel { get; }
            public double Score { get; }
        }

        [Fact]
        public void OpenedReportGivesResultSetsDataFilesAndFdrSummaryToTheViewer()
        {
            var path = Path.Combine(_folder, "viewer.tdReport");
            var scoreType = new ScoreType("P-score", "Poisson score", "PScore", "0.00E+00", 1e-4, 1e-10, true, ScoreDirection.LowerIsBetter);
            var resultSet = new ResultSet("Absolute mass", true, new List<IHitHash>(), new List<IHitHash>(), true,
                new List<IScoreType> { scoreType }, 0, 0, new List<bool> { true })
            {
                Parameters = new List<IResultParameter>()
            };
            var dataFile = DataFile.Create("run1", Path.Combine(_folder, "run1.raw"), null);
            var decoys = new IDecoyScore[] { new Decoy(AggregationLevel.Proteoform, 0.25), new Decoy(AggregationLevel.Proteoform, 0.5), new Decoy(AggregationLevel.Hit, 0.75) };

            var factory = SQLiteResultRepositoryFactory.Create("project", path);
            using (var repository = factory.GetResultRepository(true))
            {
                repository.BulkInsertScoreType(scoreType);
                repository.BulkInsertResultSet(resultSet, Array.Empty<IMinimalHitWrapper>(), new IScoreType[] { scoreType }, decoys);
                repository.BulkInsertDataFile(dataFile);
                repository.Commit();
            }

            // as MainViewModel.OpenResultFile does
            var provider = new ResultDataSetProvider(SQLiteResultRepositoryFactory.Open(path));

            var set = Assert.Single(provider.GetResultSets());
            Assert.Equal("Absolute mass", set.Name);
            Assert.Equal("run1", Assert.Single(provider.GetDataFileSummaries()).Name);
            Assert.True(provider.HasFalseDiscoveryEstimates());

            var fdr = provider.GetFalseDiscoveryRateData(AggregationLevel.Proteoform, set.Id);
            Assert.Equal(new[] { 0.25, 0.5 }, fdr.DecoyScores.OrderBy(x => x));
            Assert.Empty(fdr.ForwardScores);

            // no hits stored: the protein and proteoform pages get empty lists, not errors
            var fileIds = provider.GetDataFiles().Select(f => f.Id).ToList();
            var setIds = new List<int> { set.Id };
            Assert.Empty(provider.GetResultSummary(fileIds, setIds, set.ScoreTypes.ToList(), 0.05).Results);
            Assert.Empty(provider.GetAllProteoforms(fileIds, setIds, set.ScoreTypes.ToList(), 0.05));
            Assert.Empty(provider.GetGenericResults(AggregationLevel.Proteoform, set.Id, 0.05));
        }
    }
}
