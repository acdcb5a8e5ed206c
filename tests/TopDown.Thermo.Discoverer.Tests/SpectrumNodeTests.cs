/*
 * Runs the spectrum nodes on a small sample run. Each test gets its own temporary study folder and
 * a NodeHost named "Example" rooted there, and Dispose deletes the folder with its contents.
 * WriteRun writes the run through SampleData, and ReadMsn reads back only its MS2 spectra with the
 * host's reader factory. The Parallel Xtract test feeds those spectra to the node and gathers the
 * output in a child collector. The PUF test checks how output file names are numbered against
 * files already in the folder.
 */
using System;
using System.IO;
using System.Linq;
using DiscovererHost;
using Thermo.Magellan.MassSpec;
using Xunit;

namespace TopDown.Thermo.Discoverer.Tests
{
    /// <summary>
    /// The spectrum nodes on the host stand-in, with a small run the example host writes. Only the
    /// node without a licence feature (Parallel Xtract) is run, created through the example host;
    /// the licensed ones are refused there (see LicenceTests).
    /// </summary>
    public class SpectrumNodeTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each test instance gets a folder
        /// no other run shares.
        /// </summary>
        private readonly string _study = Path.Combine(Path.GetTempPath(), "discoverer-tests-" + Guid.NewGuid().ToString("N"));
        private readonly NodeHost _host;

        public SpectrumNodeTests()
        {
            Directory.CreateDirectory(_study);
            _host = new NodeHost(_study, "Example");
        }

        public void Dispose()
        {
            Directory.Delete(_study, true);
        }

        private string WriteRun()
        {
            var path = Path.Combine(_study, "run.spectra");
            SampleData.WriteRun(path);
            return path;
        }

        private MassSpectrumCollection ReadMsn(string path)
        {
            // The reader is disposed on leaving the block. The collection is built before then, so
            // every spectrum is read while the file is open.
            using (var reader = _host.Services.SpectrumFileReaderFactory.CreateSpectrumFileReader(path))
            {
                reader.Open(path);
                return new MassSpectrumCollection(reader.ReadFilteredSpectra(new SpectrumFilter { MSOrder = MSOrderType.Ms2 }));
            }
        }

        [Fact]
        public void ParallelXtractGivesSinglyChargedMonoisotopicMassesOfHighResolutionSpectra()
        {
            var spectra = ReadMsn(WriteRun());
            var xtract = _host.CreateNode<ParallelXtractSpectrumProcessingNode>(out _);
            // Parameters are set by name as strings and must be set before Run.
            NodeHost.SetParameter(xtract, "MultithreadingOptionsParameter", "Low");
            var collector = new SpectrumCollector();
            // The collector must be attached before Run so that the node's output reaches it.
            xtract.AddChild(collector);

            NodeHost.Run(xtract, spectra);

            // The ion-trap scan is dropped; the Orbitrap scan's fragment clusters become [M+H]+.
            var result = Assert.Single(collector.Spectra);
            Assert.Equal(2, result.Header.ScanNumbers.Single());
            // Expected values are each fragment mass plus one proton. Observed positions are
            // rounded to 2 decimals and compared in order, element by element, within 0.02.
            Assert.Equal(SampleData.FragmentMasses.Select(m => m + SampleData.Proton), result.PeakCentroids.Select(c => Math.Round(c.Position, 2)).Select(x => x), new ToleranceComparer(0.02));
            Assert.All(result.PeakCentroids, c => Assert.Equal(1, c.Charge));
            Assert.Equal(1, result.Precursor.Charge);
        }

        [Fact]
        public void PufOutputPathCountsPastExistingWorkflowResultsAndPufs()
        {
            var workflow = _host.Services.CurrentWorkflow.GetWorkflow();
            // With no earlier results in the study folder, the name is the host name, the node
            // name and counter 1.
            Assert.Equal(Path.Combine(_study, "Example_PufExport_1.puf"), ProteomeDiscovererUtility.DeterminePufOutputPath("PufExport", workflow));

            File.WriteAllText(Path.Combine(_study, "Example-01.msf"), "");
            File.WriteAllText(Path.Combine(_study, "Example-01_PufExport_1.puf"), "");
            // An existing Example-01.msf supplies the base name, and the existing _1 PUF moves the
            // counter to 2.
            Assert.Equal(Path.Combine(_study, "Example-01_PufExport_2.puf"), ProteomeDiscovererUtility.DeterminePufOutputPath("PufExport", workflow));
        }

        private class ToleranceComparer : System.Collections.Generic.IEqualityComparer<double>
        {
            private readonly double _tolerance;
            public ToleranceComparer(double tolerance) { _tolerance = tolerance; }
            /// <summary>
            /// Values within the tolerance count as equal, e.g. 1000.000 and 1000.015.
            /// </summary>
            public bool Equals(double x, double y) { return Math.Abs(x - y) <= _tolerance; }
            /// <summary>
            /// A constant hash keeps values that are equal within tolerance from landing in
            /// different buckets of hash-based comparisons.
            /// </summary>
            public int GetHashCode(double obj) { return 0; }
        }
    }
}
