/*
 * Checks that the search node classes are discovered and that the example host refuses each one
 * with the base-feature message. CandidateAbsouluteMassSearchNode is checked to be neither
 * discovered nor licensed.
 */
using System.IO;
using System.Linq;
using DiscovererHost;
using Xunit;

namespace TopDown.Thermo.Discoverer.Tests
{
    /// <summary>
    /// The search nodes all carry the base licence feature: the example host finds them and refuses
    /// each behind its licence check (the stand-in's licence service answers no).
    /// </summary>
    public class SearchNodeLicenceTests
    {
        /// <summary>
        /// Creates a fresh host per call and requires both a null node and the exact refusal
        /// wording.
        /// </summary>
        private static void AssertRefused<T>() where T : class
        {
            var host = new NodeHost(Path.GetTempPath(), "Example");

            string refusal;
            Assert.Null(host.CreateNode<T>(out refusal));
            Assert.Contains("ProSightPDBase_1_1 is not present; node not run", refusal);
        }

        [Fact]
        public void ExampleHostRefusesTheAbsoluteMassAndBiomarkerSearchNodes()
        {
            // FindNodeTypes is static and returns the node types it finds in the given assembly.
            var nodeTypes = NodeHost.FindNodeTypes(typeof(BioMarkerSearchNode).Assembly).ToList();
            Assert.Contains(typeof(AbsoluteMassSearchNode), nodeTypes);
            Assert.Contains(typeof(BioMarkerSearchNode), nodeTypes);

            AssertRefused<AbsoluteMassSearchNode>();
            AssertRefused<BioMarkerSearchNode>();
        }

        [Fact]
        public void ExampleHostRefusesTheGeneRestrictedSearchNodes()
        {
            var nodeTypes = NodeHost.FindNodeTypes(typeof(GRAMSearchNode).Assembly).ToList();
            Assert.Contains(typeof(GRAMSearchNode), nodeTypes);
            Assert.Contains(typeof(GRBMSearchNode), nodeTypes);

            AssertRefused<GRAMSearchNode>();
            AssertRefused<GRBMSearchNode>();
        }

        [Fact]
        public void CandidateAbsoluteMassSearchNodeIsNotLoadedAndIsNotLicensed()
        {
            var host = new NodeHost(Path.GetTempPath(), "Example");

            // The class is absent from discovery, and IsLicensed reports false for it as well.
            Assert.DoesNotContain(typeof(CandidateAbsouluteMassSearchNode), NodeHost.FindNodeTypes(typeof(CandidateAbsouluteMassSearchNode).Assembly));
            Assert.False(host.IsLicensed(typeof(CandidateAbsouluteMassSearchNode)));
        }
    }
}
