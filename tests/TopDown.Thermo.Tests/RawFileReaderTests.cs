/*
 * The constructor writes a three-scan raw file to a unique temporary path with the vendor's writer
 * adapters, and Dispose deletes it. Each test opens its own RawFileReader on that file and checks
 * scan info, profile and centroid data, the total ion chromatogram and profile averaging. The
 * trailer header declares charge, monoisotopic m/z and resolution in that order, and each scan's
 * trailer values are written in the same order, so what the reader reports depends on this layout.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Data.FilterEnums;
using ThermoFisher.CommonCore.Data.Interfaces;
using ThermoFisher.CommonCore.RawFileReader;
using ThermoFisher.CommonCore.RawFileReader.Writers;
using TopDown.SpectralProcessing;
using Xunit;
using RawFileReader = TopDown.Thermo.RawFileReader;

namespace TopDown.Thermo.Tests
{
    /// <summary>
    /// 003's RawFileReader over a raw file written through the vendor stand-in's writer: scans 1 and 3
    /// are MS1 (profile peak and centroid at m/z 1000, intensity 1000 and 3000), scan 2 an MS2 of
    /// 750.40 whose trailer gives charge 2, monoisotopic m/z 750.39 and resolution 60000.
    /// </summary>
    public class RawFileReaderTests : IDisposable
    {
        private readonly string _path = Path.Combine(Path.GetTempPath(), "thermo_" + Guid.NewGuid().ToString("N") + ".raw");

        public RawFileReaderTests()
        {
            // Both writers open the same path and are disposed at the end of the constructor,
            // before any test opens the file for reading.
            using (IRawFileWriter file = RawFileWriterAdapter.GetRawFileWriter(_path, false))
            using (IMassSpecDeviceWriter ms = DeviceWriterAdapter.CreateMassSpecDeviceWriter(_path, SpectrumPacketType.ProfileSpectrum))
            {
                var headers = new MassSpecGenericHeaders
                {
                    TrailerExtraHeader = new IHeaderItem[]
                    {
                        new HeaderItem("Charge State:", GenericDataTypes.LONG, 0, false),
                        new HeaderItem("Monoisotopic M/Z:", GenericDataTypes.DOUBLE, 4, false),
                        new HeaderItem("Orbitrap Resolution:", GenericDataTypes.DOUBLE, 0, false)
                    }
                };
                // The run must be prepared with the trailer header before any trailer or scan data
                // is written.
                Assert.True(ms.PrepareForRun(null, headers, null, null));
                var parser = FilterParserFactory.CreateFilterParser();
                for (int scan = 1; scan <= 3; scan++)
                {
                    bool ms2 = scan == 2;
                    // Scans 1 and 2 get height 1000 and scan 3 gets 3000. The height sets the
                    // profile apex, the centroid intensity and the scan's TIC.
                    double height = scan == 3 ? 3000 : 1000;
                    var centroids = new CentroidStream();
                    // Every scan gets a single centroid at m/z 1000 with resolution 60000.
                    centroids.SetLabelPeaks(new[] { new LabelPeak { Mass = 1000, Intensity = height, Noise = 10, Baseline = 1, Resolution = 60000 } });
                    // Values follow the header order. MS1 scans get charge 0 and monoisotopic m/z
                    // 0.0, while scan 2 gets 2 and 750.39.
                    Assert.True(ms.WriteTrailerExtraData(new object[] { ms2 ? 2 : 0, ms2 ? 750.39 : 0.0, 60000.0 }));
                    Assert.True(ms.WriteInstData(new MsInstrumentData
                    {
                        EventData = new ScanEventBuilder(parser.GetFilterFromString(ms2
                            ? "FTMS + c ESI d Full ms2 750.40@hcd30.00 [120.00-2000.00]"
                            : "FTMS + p ESI Full ms [400.00-2000.00]")),
                        StatisticsData = new ScanStatistics { StartTime = scan * 0.1, TIC = height, LowMass = ms2 ? 120 : 400, HighMass = 2000 },
                        ScanData = new SegmentedScan
                        {
                            Positions = new[] { 999.98, 999.99, 1000.0, 1000.01, 1000.02 },
                            Intensities = new[] { 0, height / 2, height, height / 2, 0 },
                            SegmentLengths = new[] { 5 },
                            Ranges = new[] { new ThermoFisher.CommonCore.Data.Business.Range(400, 2000) }
                        },
                        CentroidData = centroids
                    }));
                }
            }
        }

        public void Dispose()
        {
            File.Delete(_path);
        }

        [Fact]
        public async Task GetScanInfo_ReadsLevelRangeAndPrecursorFromFilterAndTrailer()
        {
            using var reader = new RawFileReader(_path);

            Assert.Equal(1, reader.FirstScanNumber);
            Assert.Equal(3, reader.LastScanNumber);
            var ms1 = await reader.GetScanInfo(1);
            Assert.Equal(1, ms1.Level);
            Assert.Equal(PeakDataType.Profile, ms1.PeakDataType);
            var ms2 = await reader.GetScanInfo(2);
            Assert.Equal(2, ms2.Level);
            // 2 × 0.1 minutes, compared to 6 decimal places because the product is not exact in
            // floating point.
            Assert.Equal(0.2, ms2.RetentionTime.Value, 6);
            Assert.Equal(DetectionType.FourierTransform, ms2.DetectionType);
            Assert.Equal(ScanMode.Full, ms2.ScanMode);
            Assert.Equal(120, ms2.StartMz);
            Assert.Equal(2000, ms2.EndMz);
            // Resolution comes from the trailer value 60000, not from a default.
            Assert.Equal(60000, ms2.Resolution);
            var precursor = Assert.Single(ms2.Precursors);
            // TargetMz comes from the filter's 750.40, while charge and monoisotopic m/z come from
            // the trailer.
            Assert.Equal(750.4, precursor.TargetMz, 6);
            Assert.Equal(2, precursor.Charge);
            Assert.Equal(750.39, precursor.MonoisotopicMz, 6);
            Assert.Equal("HCD", precursor.FragmentationMethodId);
            Assert.Equal(30, precursor.CollisionEnergy);
        }

        [Fact]
        public async Task GetProfileAndCentroidScanData_ReturnTheStoredPoints()
        {
            using var reader = new RawFileReader(_path);

            var profile = await reader.GetProfileScanData(3);
            Assert.Equal(new[] { 999.98, 999.99, 1000.0, 1000.01, 1000.02 }, profile.GetMz());
            // Index 2 is the m/z 1000.0 apex, which holds scan 3's height of 3000.
            Assert.Equal(3000, profile.GetIntensity()[2]);
            var centroid = await reader.GetCentroidScanData(3);
            Assert.Equal(new[] { 1000.0 }, centroid.GetMz());
            Assert.Equal(new[] { 3000.0 }, centroid.GetIntensity());
            // The centroid arrays come from the single label peak, including its resolution.
            Assert.Equal(new[] { 60000.0 }, centroid.GetResolution());
        }

        [Fact]
        public async Task GetTotalIonChromatogram_GivesOnePointPerScan()
        {
            using var reader = new RawFileReader(_path);

            var tic = await reader.GetTotalIonChromatogram();

            // Times are rounded because 3 × 0.1 is not exactly 0.3 in floating point.
            Assert.Equal(new[] { 0.1, 0.2, 0.3 }, tic.GetTimes().Select(t => Math.Round(t, 6)));
            Assert.Equal(new[] { 1, 2, 3 }, tic.GetScanNumbers());
            // The third point is scan 3, whose TIC was written as 3000.
            Assert.Equal(3000, tic.GetIntensities()[2], 6);
        }

        [Fact]
        public async Task AverageProfile_OfTheMs1Scans_GivesTheirMean()
        {
            using var reader = new RawFileReader(_path);

            var average = await reader.AverageProfile(new[] { 1, 3 });

            // Finds the point nearest m/z 1000 instead of assuming index 2, so the check does not
            // depend on the averaged spectrum's m/z grid.
            int apex = Array.IndexOf(average.GetMz(), average.GetMz().OrderBy(mz => Math.Abs(mz - 1000)).First());
            // The mean of the apex heights of scans 1 and 3: (1000 + 3000) / 2 = 2000.
            Assert.Equal(2000, average.GetIntensity()[apex], 6);
        }
    }
}
