/*
 * Builds real report databases in a temporary folder for each test and reads them back through
 * ResultDataSetProvider. The first test writes a demo .pufdb, creates a report, generates results,
 * computes FDR and loads it. It then opens the report and walks from entries to isoforms,
 * proteoforms and hit detail, checking the q-value cutoffs along the way. The second test creates
 * a report through the repository factory, loads ion types into its core information repository,
 * and checks that the provider sees them. xUnit creates a new instance for each test, so each test
 * gets its own folder, created in the constructor and removed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TopDown.Database.ResultDataSet;
using TopDown.MassSpectrometry;
using TopDown.Reporting;
using TopDown.Reporting.Statistics;
using TopDown.Results;
using TopDown.SpectralProcessing;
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
            // An IOException during cleanup, such as from a file still held open, is ignored so
            // that it does not fail the test.
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        [Fact]
        public async Task ReportMadeAsTheExampleMakesItGivesEntriesProteoformsAndHitDetailsToTheViewer()
        {
            // as examples/TopDownReportExample --demo does: a .pufdb with forward and decoy hits, a new report with the
            // embedded core information, generator, FDR calculator and reporting loader
            var folder = new DirectoryInfo(_folder);
            var path = Path.Combine(_folder, "viewer.tdReport");
            // The generator below is given this same folder, where demo.pufdb now lies.
            DemoPufDb.Write(Path.Combine(_folder, "demo.pufdb"));
            new SQLiteReportingDatabaseAdmin(path).CreateDatabase(overwrite: true);
            ReportCoreInformation.Load(path);
            // MaxDegreeOfParallelism 1 keeps result generation on a single thread.
            var generator = new PufDbResultSetGenerator(folder, folder, new ParallelOptions { MaxDegreeOfParallelism = 1 }, 1);
            var output = await generator.Generate(null, null, path, CancellationToken.None, null);
            var fdr = new FdrCalculator(new EnhancedQValueCalculator(), HitAggregateType.Max).CalculateFdr(output, false, 0.05, CancellationToken.None, null).ToList();
            using (var loader = new SQLiteReportingLoader(path))
            {
                // The reader callback returns a completed task holding null, so no instrument data
                // file is opened during loading.
                await loader.LoadFdrResults(fdr, output.DataFilePaths, _ => Task.FromResult<IInstrumentDataFileReader>(null), null, null, null, generator, false);
                // Commit runs before the loader is disposed, so the results are in the file before
                // the provider opens it.
                loader.Commit();
            }

            // as MainViewModel.OpenResultFile does
            var provider = new ResultDataSetProvider(SQLiteResultRepositoryFactory.Open(path));

            var set = Assert.Single(provider.GetResultSets());
            Assert.Equal("Absolute Mass", set.Name);
            Assert.Equal("demo.raw", Assert.Single(provider.GetDataFileSummaries()).Name);
            Assert.True(provider.HasFalseDiscoveryEstimates());
            Assert.NotEmpty(provider.GetFalseDiscoveryRateData(AggregationLevel.Proteoform, set.Id).ForwardScores);

            var fileIds = provider.GetDataFiles().Select(f => f.Id).ToList();
            var setIds = new List<int> { set.Id };
            var entries = provider.GetResultSummary(fileIds, setIds, set.ScoreTypes.ToList(), 0.05).Results;
            Assert.NotEmpty(entries);
            // At the 0.05 cutoff there are as many proteoforms as summary entries.
            Assert.Equal(entries.Count, provider.GetAllProteoforms(fileIds, setIds, set.ScoreTypes.ToList(), 0.05).Count);
            var isoform = Assert.Single(provider.GetIsoformResultSummary(entries[0].Id, fileIds, setIds, set.ScoreTypes.ToList(), 0.05, true));
            var proteoform = Assert.Single(provider.GetProteoformResultSummary(isoform.IsoformId, fileIds, setIds, 0.05, true));
            Assert.Equal("B", Assert.Single(proteoform.MatchingFragmentIons).IonType.Id);
            // a proteoform above the cutoff is left out: an entry within 5% whose proteoform is not within 1%
            var looser = Assert.Single(provider.GetIsoformResultSummary(entries.First(e => e.GlobalQValue > 0.01).Id, fileIds, setIds, set.ScoreTypes.ToList(), 0.05, true));
            Assert.Empty(provider.GetProteoformResultSummary(looser.IsoformId, fileIds, setIds, 0.01, true));
            var detail = provider.GetProteoformResult(proteoform.HitId);
            Assert.Equal("B", Assert.Single(detail.MatchingFragmentIons).IonType.Id);
            // the hit's detail names the proteoform its Proteoform-level confidence points at, with that proteoform's range
            Assert.NotEqual(0, proteoform.ProteoformId);
            Assert.Equal((proteoform.ProteoformId, 0, 10), (detail.ProteoformId, detail.StartIndex, detail.EndIndex));
        }

        [Fact]
        public void CoreInformationLoadedThroughTheResultRepositoryOfANewReportReachesTheViewer()
        {
            // a report made over SQLiteResultRepositoryFactory.Create (as ReportDatabaseCreator writes into) gets its
            // core information through the factory's repository, which saves it in its stateful session
            var path = Path.Combine(_folder, "created.tdReport");
            // The cast reaches GetCoreInformationRepository; embedded ion types are wrapped as
            // IonType and committed before the repository is disposed.
            using (var repository = ((ResultRepositoryFactory)SQLiteResultRepositoryFactory.Create("project", path)).GetCoreInformationRepository())
            {
                repository.LoadIonTypes(InMemoryCoreInformationProvider.CreateFromEmbedded().GetIonTypes().Select(x => new IonType(x)).ToList());
                repository.Commit();
            }

            // Opening the path again with a new factory shows that the ion types were written to
            // the file.
            var provider = new ResultDataSetProvider(SQLiteResultRepositoryFactory.Open(path));

            Assert.Contains(provider.CoreInformationProvider.GetIonTypes(), x => x.Id == "B");
        }
    }
}
