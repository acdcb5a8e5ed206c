/*
 * Builds a centroid MS1 scan from the averagine isotope intensities of mass 10000 at charges 8, 9
 * and 10. The scan is written into a new raw file with the CommonCore writers and read back as
 * scan 1 through the project's RawFileReader. The test then checks that Xtract returns one
 * monoisotopic mass carrying exactly those three charges. Data flows from the peak list to a
 * CentroidStream, into the raw file, through the reader and into Xtract, so the reader's
 * conversion is tested along with the deconvolution. The file has a unique temporary name and is
 * deleted in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ThermoFisher.CommonCore.Averagine;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Data.FilterEnums;
using ThermoFisher.CommonCore.Data.Interfaces;
using ThermoFisher.CommonCore.RawFileReader;
using ThermoFisher.CommonCore.RawFileReader.Writers;
using Xunit;
using RawFileReader = TopDown.Thermo.RawFileReader;

namespace TopDown.Thermo.Tests
{
    public class XtractTests
    {
        private const double Proton = 1.00727646688;

        /// <summary>
        /// Writes one centroid MS1 scan holding the averagine isotope peaks of a molecule of monoisotopic
        /// mass 10000 at charges 8, 9 and 10, then deconvolutes the scan as the reader gives it.
        /// </summary>
        [Fact]
        public async Task InferMass_OnCentroidScanFromRawFile_FindsTheMonoisotopicMassAndItsCharges()
        {
            const double mass = 10000;
            var peaks = new List<LabelPeak>();
            AveragineEntry entry = Averagines.Calculate(mass);
            foreach (int z in new[] { 8, 9, 10 })
            {
                for (int i = 0; i < entry.Intensities.Length; i++)
                {
                    // Isotopes with an averagine intensity below 1 are skipped, which trims the
                    // weak tail of the envelope.
                    if (entry.Intensities[i] < 1) continue;
                    // Isotope i at charge z lies at (M + z·proton)/z plus i isotope steps divided
                    // by z; for z = 10 and i = 0 that is (10000 + 10.0073)/10 ≈ 1001.007.
                    double mz = (mass + z * Proton) / z + i * Averagines.IsotopeStep / z;
                    peaks.Add(new LabelPeak { Mass = mz, Intensity = 1000 * entry.Intensities[i], Noise = 10, Baseline = 1, Resolution = 60000 });
                }
            }
            // Peaks were appended one charge at a time, so the three envelopes interleave in m/z;
            // sorting puts all label peaks in ascending m/z before they go into the stream.
            peaks.Sort((a, b) => a.Mass.CompareTo(b.Mass));

            string path = Path.Combine(Path.GetTempPath(), "xtract_" + Guid.NewGuid().ToString("N") + ".raw");
            try
            {
                // Both writers are disposed at the end of this using block, before the reader
                // opens the same path.
                using (IRawFileWriter file = RawFileWriterAdapter.GetRawFileWriter(path, false))
                using (IMassSpecDeviceWriter ms = DeviceWriterAdapter.CreateMassSpecDeviceWriter(path, SpectrumPacketType.ProfileSpectrum))
                {
                    Assert.True(ms.PrepareForRun(null, null, null, null));
                    var centroids = new CentroidStream();
                    centroids.SetLabelPeaks(peaks.ToArray());
                    Assert.True(ms.WriteInstData(new MsInstrumentData
                    {
                        EventData = new ScanEventBuilder(FilterParserFactory.CreateFilterParser().GetFilterFromString("FTMS + c ESI Full ms [400.00-2000.00]")),
                        StatisticsData = new ScanStatistics { StartTime = 0.1, LowMass = 400, HighMass = 2000 },
                        CentroidData = centroids
                    }));
                }

                // Scan numbers start at 1, and the file holds only the one scan written above.
                using var reader = new RawFileReader(path);
                var spectrum = await reader.GetCentroidScanData(1);

                var masses = new Xtract(new XtractParameters()).InferMass(spectrum, 400, 2000);

                var found = Assert.Single(masses);
                Assert.Equal(MassType.Monoisotopic, found.MassType);
                Assert.InRange(found.Mass, mass - 0.05, mass + 0.05);
                Assert.Equal(new[] { 8, 9, 10 }, found.ChargeStates.Select(c => c.Charge).OrderBy(z => z));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
