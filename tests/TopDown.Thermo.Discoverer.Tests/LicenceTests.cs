/*
 * Checks the example NodeHost's licence gate and its node discovery. CreateNode returns null and
 * fills the refusal text when a node's licence feature is absent, and returns the node with a null
 * refusal otherwise. FindNodeTypes returns concrete classes marked [ProcessingNode] and leaves out
 * abstract bases and unmarked classes.
 */
using System;
using System.IO;
using System.Linq;
using DiscovererHost;
using Xunit;

namespace TopDown.Thermo.Discoverer.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void ExampleHostRunsOnlyNodesWhoseLicenceFeatureIsPresent()
        {
            var host = new NodeHost(Path.GetTempPath(), "Example");

            string refusal;
            Assert.Null(host.CreateNode<PufExporterSpectrumProcessingNode>(out refusal));
            Assert.Contains("ProSightPDBase_1_1 is not present", refusal);
            Assert.Null(host.CreateNode<SpectrumFileReaderProcessingNode>(out refusal));
            Assert.Contains("ProSightPDHighMass_1_1", refusal);
            // This node needs no licence feature, so the host creates it and leaves the refusal
            // text null.
            Assert.NotNull(host.CreateNode<ParallelXtractSpectrumProcessingNode>(out refusal));
            Assert.Null(refusal);
        }

        [Fact]
        public void ExampleHostFindsTheRegisteredNodeClassesOnly()
        {
            // Searches the assembly that holds the node classes, found through one known node
            // type.
            var names = NodeHost.FindNodeTypes(typeof(ParallelXtractSpectrumProcessingNode).Assembly).Select(t => t.Name).ToList();

            Assert.Contains("SpectrumFileReaderProcessingNode", names);
            Assert.Contains("ParallelXtractSpectrumProcessingNode", names);
            Assert.Contains("PufExporterSpectrumProcessingNode", names);
            // Abstract bases and classes without [ProcessingNode] are not nodes.
            Assert.DoesNotContain("CandidateAbsouluteMassSearchNode", names);
            Assert.DoesNotContain("CrawlerNodeBase", names);
        }
    }
}
