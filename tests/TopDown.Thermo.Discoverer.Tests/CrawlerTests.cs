using System.IO;
using DiscovererHost;
using Xunit;

namespace TopDown.Thermo.Discoverer.Tests
{
    /// <summary>
    /// The cRAWler nodes carry licence features: the example host refuses both behind its licence
    /// check (the stand-in's licence service answers no), so neither is run.
    /// </summary>
    public class CrawlerTests
    {
        [Fact]
        public void ExampleHostRefusesBothCrawlers()
        {
            var host = new NodeHost(Path.GetTempPath(), "Example");

            string refusal;
            Assert.Null(host.CreateNode<HighHighCrawlerProcessingNode>(out refusal));
            Assert.Contains("ProSightPDBase_1_1 is not present; node not run", refusal);
            Assert.Null(host.CreateNode<LowHighCrawlerProcessingNode>(out refusal));
            Assert.Contains("ProSightPDHighMass_1_1 is not present; node not run", refusal);
        }
    }
}
