using System;
using System.IO;
using System.Linq;
using Thermo.Magellan.BL.Data;
using Thermo.Magellan.MassSpec;
using TopDown.Thermo.Discoverer;

namespace DiscovererHost
{
    /// <summary>
    /// Example host of the 008 nodes. Usage: DiscovererHost [study folder]. It writes a small run
    /// as the stand-in's spectrum file, lists the node classes with their licence answers, and
    /// runs Spectrum Selector, the two cRAWlers, Parallel Xtract and PUF Exporter, each node behind the
    /// licence check.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var study = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "discoverer-host-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(study);
            var spectrumFile = Path.Combine(study, "run.spectra");
            SampleData.WriteRun(spectrumFile);
            Console.WriteLine("Study folder: " + study);
            Console.WriteLine("Spectrum file: " + spectrumFile);

            var host = new NodeHost(study, "Example");
            Console.WriteLine();
            Console.WriteLine("Node classes:");
            foreach (var type in NodeHost.FindNodeTypes(typeof(SpectrumFileReaderProcessingNode).Assembly))
            {
                var feature = NodeHost.LicenseFeatureOf(type);
                Console.WriteLine("  {0,-45} licence {1}: {2}", type.Name, feature ?? "(none)",
                    feature == null ? "not needed" : host.IsLicensed(type) ? "present" : "not present");
            }
            Console.WriteLine();

            // 1. Spectrum Selector: reads the spectrum file.
            string refusal;
            var spectra = new MassSpectrumCollection();
            var selector = host.CreateNode<SpectrumFileReaderProcessingNode>(out refusal);
            if (selector != null)
            {
                var collector = new SpectrumCollector();
                selector.AddChild(collector);
                selector.OnResultsSent(null, new[] { new SpectrumFile { ID = 1, SpectrumFileID = 1, FullVirtualFileName = spectrumFile, FullPhysicalFileName = spectrumFile } });
                selector.OnParentNodeFinished(null, null);
                spectra.AddRange(collector.Spectra);
            }
            else
            {
                // The host's part without the node: the stand-in's reader gives the MSn spectra.
                Console.WriteLine(refusal);
                using (var reader = host.Services.SpectrumFileReaderFactory.CreateSpectrumFileReader(spectrumFile))
                {
                    reader.Open(spectrumFile);
                    spectra.AddRange(reader.ReadFilteredSpectra(new SpectrumFilter { MSOrder = MSOrderType.Ms2 }));
                }
                Console.WriteLine("Host read {0} MSn spectra from the file.", spectra.Count);
            }

            // 2. The cRAWlers group MS1/MS2 by precursor, average and deconvolve them (High/High: Xtract;
            //    Low/High: ReSpect for precursors through 040 and the ReSpectWrapper program).
            var highHigh = host.CreateNode<HighHighCrawlerProcessingNode>(out refusal);
            if (highHigh != null)
            {
                var collector = new SpectrumCollector();
                highHigh.AddChild(collector);
                NodeHost.Run(highHigh, SampleData.MakeRun().Take(2));
                Console.WriteLine("High/High cRAWler: {0} spectra", collector.Spectra.Count);
            }
            else
                Console.WriteLine(refusal);
            if (host.CreateNode<LowHighCrawlerProcessingNode>(out refusal) == null)
                Console.WriteLine(refusal);

            // 3. Parallel Xtract: decharges and deisotopes high-resolution spectra.
            var xtract = host.CreateNode<ParallelXtractSpectrumProcessingNode>(out refusal);
            if (xtract != null)
            {
                NodeHost.SetParameter(xtract, "MultithreadingOptionsParameter", "Low");
                var collector = new SpectrumCollector();
                xtract.AddChild(collector);
                NodeHost.Run(xtract, spectra);
                foreach (var message in xtract.Messages)
                    Console.WriteLine("  [Parallel Xtract] " + message);
                foreach (var s in collector.Spectra)
                    Console.WriteLine("Parallel Xtract: scan {0} -> singly charged masses {1}", s.Header.ScanNumbers.First(),
                        string.Join(", ", s.PeakCentroids.Select(c => c.Position.ToString("F3"))));
                spectra = new MassSpectrumCollection(collector.Spectra);
            }
            else
                Console.WriteLine(refusal);

            // 4. PUF Exporter: writes the spectra to a .puf in the study folder.
            var exporter = host.CreateNode<PufExporterSpectrumProcessingNode>(out refusal);
            if (exporter != null)
            {
                NodeHost.Run(exporter, spectra);
                foreach (var message in exporter.Messages)
                    Console.WriteLine("  [PUF Exporter] " + message);
            }
            else
                Console.WriteLine(refusal);

            // 5. The database searches (absolute mass, biomarker, gene restricted absolute mass and
            // biomarker), each behind its licence check, set to search the proteoform database file the
            // user would choose (proteoforms.sqlite in the study folder).
            var database = Path.Combine(study, "proteoforms.sqlite");
            RunSearch<AbsoluteMassSearchNode>(host, spectra, database);
            RunSearch<BioMarkerSearchNode>(host, spectra, database);
            RunSearch<GRAMSearchNode>(host, spectra, database);
            RunSearch<GRBMSearchNode>(host, spectra, database);
            return 0;
        }

        private static void RunSearch<TNode>(NodeHost host, System.Collections.Generic.IEnumerable<MassSpectrum> spectra, string database)
            where TNode : SearchNodeBase
        {
            string refusal;
            var node = host.CreateNode<TNode>(out refusal);
            if (node == null)
            {
                Console.WriteLine(refusal);
                return;
            }
            NodeHost.SetParameter(node, "SQliteDatabase", database);
            NodeHost.Run(node, spectra);
            foreach (var message in node.Messages)
                Console.WriteLine("  [" + typeof(TNode).Name + "] " + message);
        }
    }
}
