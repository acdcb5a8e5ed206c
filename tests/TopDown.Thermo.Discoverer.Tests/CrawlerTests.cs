using System;
using System.IO;
using System.Linq;
using DiscovererHost;
using Thermo.Magellan.MassSpec;
using Xunit;

namespace TopDown.Thermo.Discoverer.Tests
{
    /// <summary>
    /// The High/High cRAWler on the host stand-in: MS1 and MS2 spectra of the example run are
    /// grouped by precursor (032), averaged, and deisotoped by Xtract (the vendor stand-in), precursor
    /// and fragments alike. Created directly, as a unit test of the node's code.
    /// </summary>
    public class CrawlerTests : IDisposable
    {
        private readonly string _study = Path.Combine(Path.GetTempPath(), "crawler-tests-" + Guid.NewGuid().ToString("N"));
        private readonly NodeHost _host;

        public CrawlerTests()
        {
            Directory.CreateDirectory(_study);
            _host = new NodeHost(_study, "Example");
        }

        public void Dispose()
        {
            Directory.Delete(_study, true);
        }

        private MassSpectrumCollection ReadHighResolutionScans()
        {
            var path = Path.Combine(_study, "run.spectra");
            SampleData.WriteRun(path);
            using (var reader = _host.Services.SpectrumFileReaderFactory.CreateSpectrumFileReader(path))
            {
                reader.Open(path);
                // MS1 (scan 1) and its HCD MS2 (scan 2).
                return new MassSpectrumCollection(reader.ReadFilteredSpectra(null).Take(2));
            }
        }

        [Fact]
        public void HighHighCrawlerGivesDechargedDeisotopedSpectra()
        {
            var crawler = new HighHighCrawlerProcessingNode();
            NodeHost.SetParameter(crawler, "MultithreadingOptionsParameter", "Low");
            var collector = new SpectrumCollector();
            crawler.AddChild(collector);

            crawler.OnResultsSent(null, ReadHighResolutionScans());
            crawler.OnParentNodeFinished(null, null);

            Assert.True(collector.ParentFinished);
            var spectrum = collector.Spectra.First();
            Assert.Equal(ActivationTypes.HCD, spectrum.ScanEvent.ActivationTypes);
            Assert.Equal(SampleData.IntactMass + SampleData.Proton, spectrum.Precursor.MonoisotopicPeakCentroids.Single().Position, 2);
            Assert.Equal(SampleData.FragmentMasses.Select(m => m + SampleData.Proton).ToArray(),
                spectrum.PeakCentroids.Select(c => Math.Round(c.Position, 2)).ToArray(), new ToleranceComparer(0.02));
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
