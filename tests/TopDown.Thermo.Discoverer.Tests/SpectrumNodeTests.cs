using System;
using System.IO;
using System.Linq;
using DiscovererHost;
using Thermo.Magellan.BL.Data;
using Thermo.Magellan.BL.Processing;
using Thermo.Magellan.MassSpec;
using Xunit;

namespace TopDown.Thermo.Discoverer.Tests
{
    /// <summary>
    /// The spectrum nodes on the host stand-in, with a small run the example host writes. The
    /// licensed nodes are created here directly, as unit tests of their code; the example host
    /// itself does not run them (see LicenceTests).
    /// </summary>
    public class SpectrumNodeTests : IDisposable
    {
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
            using (var reader = _host.Services.SpectrumFileReaderFactory.CreateSpectrumFileReader(path))
            {
                reader.Open(path);
                return new MassSpectrumCollection(reader.ReadFilteredSpectra(new SpectrumFilter { MSOrder = MSOrderType.Ms2 }));
            }
        }

        [Fact]
        public void SpectrumSelectorSendsTheMSnSpectraOfTheFile()
        {
            var path = WriteRun();
            var selector = new SpectrumFileReaderProcessingNode();
            var collector = new SpectrumCollector();
            selector.AddChild(collector);

            selector.OnResultsSent(null, new[] { new SpectrumFile { ID = 7, SpectrumFileID = 3, FullVirtualFileName = path, FullPhysicalFileName = path } });
            selector.OnParentNodeFinished(null, null);

            Assert.True(collector.ParentFinished);
            Assert.Equal(new[] { 2, 3 }, collector.Spectra.Select(s => s.Header.ScanNumbers.Single()));
            Assert.All(collector.Spectra, s => Assert.Equal(7, s.Header.SpectrumIdentifiers[0].FileID));
            // Every precursor is taken as charge 2: (m/z - H+) * 2 + H+.
            var expected = (SampleData.PrecursorMz - SampleData.Proton) * 2 + SampleData.Proton;
            Assert.Equal(expected, collector.Spectra[0].Precursor.SinglyChargedMass.Mass, 3);
            Assert.Equal(3, _host.Services.WorkflowService.WorkflowSettings.FileSpectraCount[3]);
        }

        [Fact]
        public void SpectrumSelectorFailsAFileWhoseMs1HasNoProfileWhenProfileIsWanted()
        {
            var run = SampleData.MakeRun();
            run[0].ProfilePoints.Clear();
            var path = Path.Combine(_study, "centroid.spectra");
            SpectrumFileWriter.Write(path, run);
            var selector = new SpectrumFileReaderProcessingNode();
            var collector = new SpectrumCollector();
            selector.AddChild(collector);

            selector.OnResultsSent(null, new[] { new SpectrumFile { ID = 1, SpectrumFileID = 1, FullVirtualFileName = path, FullPhysicalFileName = path } });

            Assert.Throws<DivideByZeroException>(() => selector.OnParentNodeFinished(null, null));
            // The file name is cut from the path at backslashes, so here the message holds the path.
            Assert.Contains(selector.Messages, m => m.StartsWith("Error: ") && m.EndsWith("centroid.spectra does not contain required profile points"));
            Assert.Contains("Error: All input files failed", selector.Messages);
            Assert.Empty(collector.Spectra);
        }

        [Fact]
        public void ParallelXtractGivesSinglyChargedMonoisotopicMassesOfHighResolutionSpectra()
        {
            var spectra = ReadMsn(WriteRun());
            var xtract = _host.CreateNode<ParallelXtractSpectrumProcessingNode>(out _);
            NodeHost.SetParameter(xtract, "MultithreadingOptionsParameter", "Low");
            var collector = new SpectrumCollector();
            xtract.AddChild(collector);

            NodeHost.Run(xtract, spectra);

            // The ion-trap scan is dropped; the Orbitrap scan's fragment clusters become [M+H]+.
            var result = Assert.Single(collector.Spectra);
            Assert.Equal(2, result.Header.ScanNumbers.Single());
            Assert.Equal(SampleData.FragmentMasses.Select(m => m + SampleData.Proton), result.PeakCentroids.Select(c => Math.Round(c.Position, 2)).Select(x => x), new ToleranceComparer(0.02));
            Assert.All(result.PeakCentroids, c => Assert.Equal(1, c.Charge));
            Assert.Equal(1, result.Precursor.Charge);
        }

        [Fact]
        public void PufExporterWritesAPufThatLibPufReadsBack()
        {
            var spectra = ReadMsn(WriteRun());
            var exporter = new PufExporterSpectrumProcessingNode();
            var collector = new SpectrumCollector();
            exporter.AddChild(collector);

            NodeHost.Run(exporter, spectra);

            Assert.Equal(2, collector.Spectra.Count);   // passed on unchanged
            var puf = Path.Combine(_study, "Example_PufExport_1.puf");
            Assert.True(File.Exists(puf));
            var ds = new libPUF.DataSet();
            ds.OpenPuf(puf);
            var experiments = ds.Experiments.Cast<libPUF.Experiment>().OrderBy(e => e.ID).ToList();
            Assert.Equal(2, experiments.Count);
            var fragments = experiments[0].Fragments.Cast<libPUF.MassNode>().ToList();
            Assert.Equal(spectra[0].PeakCentroids.Count, fragments.Count);
        }

        [Fact]
        public void PufOutputPathCountsPastExistingWorkflowResultsAndPufs()
        {
            var workflow = _host.Services.CurrentWorkflow.GetWorkflow();
            Assert.Equal(Path.Combine(_study, "Example_PufExport_1.puf"), ProteomeDiscovererUtility.DeterminePufOutputPath("PufExport", workflow));

            File.WriteAllText(Path.Combine(_study, "Example-01.msf"), "");
            File.WriteAllText(Path.Combine(_study, "Example-01_PufExport_1.puf"), "");
            Assert.Equal(Path.Combine(_study, "Example-01_PufExport_2.puf"), ProteomeDiscovererUtility.DeterminePufOutputPath("PufExport", workflow));
        }

        private class ToleranceComparer : System.Collections.Generic.IEqualityComparer<double>
        {
            private readonly double _tolerance;
            public ToleranceComparer(double tolerance) { _tolerance = tolerance; }
            public bool Equals(double x, double y) { return Math.Abs(x - y) <= _tolerance; }
            public int GetHashCode(double obj) { return 0; }
        }
    }
}
