/*
 * Writes a small raw file with the writer factories, opens it with RawFileReaderAdapter, and
 * checks both the read-back values and the export extension methods. xUnit builds a new instance
 * for each test, so each test gets its own temporary folder, which Dispose removes. WriteSource
 * fills that folder with the same 4-scan source each time. The export tests then read the copy and
 * check that scans are renumbered, that mass ranges are cut, and that averaged or
 * background-subtracted scans were written. Two tests check that bad input is refused with
 * ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Data.FilterEnums;
using ThermoFisher.CommonCore.Data.Interfaces;
using ThermoFisher.CommonCore.RawFileReader;
using Xunit;
using Range = ThermoFisher.CommonCore.Data.Business.Range;

namespace ThermoFisher.CommonCore.RawFileWriter.Tests
{
    /// <summary>
    /// Raw files written through 014's factories and read back; 014's export extensions on such files.
    /// The source file has 4 scans: MS1 (1, 3) and MS2 of 750.40 (2, 4), each MS2's trailer naming the
    /// MS1 before it as master scan.
    /// </summary>
    public class ExportRawFileTests : IDisposable
    {
        /// <summary>
        /// A GUID in the name keeps each test's folder apart from the others.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "rawwriter_" + Guid.NewGuid().ToString("N"));

        public ExportRawFileTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // A recursive delete removes the source, the method text and every export in one call.
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void FactoriesWriteFileThatReaderReadsBack()
        {
            string source = WriteSource();

            using (var raw = RawFileReaderAdapter.FileFactory(source))
            {
                Assert.False(raw.IsError);
                Assert.False(raw.InAcquisition);
                Assert.Equal("tester", raw.FileHeader.WhoCreatedId);
                Assert.Equal("Ubiquitin", raw.SampleInformation.SampleName);
                Assert.Equal(new[] { "Orbitrap" }, raw.GetAllInstrumentNamesFromInstrumentMethod());
                // The method text comes back exactly as WriteSource stored it from method.txt,
                // trailing newline included.
                Assert.Equal("Spray voltage 3.5 kV\n", raw.GetInstrumentMethod(0));

                // The scan, run header and log queries below go to the selected device, which here
                // is the one MS device that WriteSource wrote.
                raw.SelectInstrument(Device.MS, 1);
                Assert.Equal("Orbitrap Fusion", raw.GetInstrumentData().Model);
                Assert.Equal(4, raw.RunHeaderEx.LastSpectrum);
                // End time 0.4 is the start time of scan 4 (4 × 0.1).
                Assert.Equal(0.4, raw.RunHeaderEx.EndTime, 6);
                Assert.Equal("FTMS + c ESI d Full ms2 750.40@hcd30.00 [120.00-2000.00]", raw.GetFilterForScanNumber(2).ToString());
                // Scan 3 is an MS1 scan; its centroids hold the two label peaks in mass order.
                Assert.Equal(new[] { 500.02, 750.4 }, raw.GetCentroidStream(3, false).Masses);
                // The profile written for every scan has six points in one segment.
                Assert.Equal(6, raw.GetSegmentedScanFromScanNumber(1, null).Positions.Length);
                // Index 1 of the trailer is "Master Scan Number:"; scan 4 names scan 3.
                Assert.Equal(3, (int)raw.GetTrailerExtraValues(4)[1]);
                // Index 0 is the charge state, given as text in the formatted trailer.
                Assert.Equal("2", raw.GetTrailerExtraInformation(4).Values[0]);
                // The only status log entry, written at time 0.0, is returned for time 0.3.
                Assert.Equal(1.5e-10, (double)raw.GetStatusLogEntry(0.3).Values[0]);
                Assert.Equal(3.5, (double)raw.GetTuneDataValues(0)[0]);
                Assert.Equal("Spray unstable", raw.GetErrorLogItem(0).Message);
            }
        }

        [Fact]
        public void ExportToRawFileRenumbersMasterScans()
        {
            string source = WriteSource();
            string export = Path.Combine(_folder, "export.raw");

            using (var raw = RawFileReaderAdapter.FileFactory(source))
            {
                // Scans 1, 3 and 4 are written as scans 1, 2 and 3 of the copy.
                Assert.True(raw.ExportToRawFile(export, new[] { 1, 3, 4 }));
            }

            using (var copy = RawFileReaderAdapter.FileFactory(export))
            {
                copy.SelectInstrument(Device.MS, 1);
                Assert.Equal(3, copy.RunHeaderEx.LastSpectrum);
                // The copy's scan 3 keeps source scan 4's time of 0.4.
                Assert.Equal(0.4, copy.RetentionTimeFromScanNumber(3), 6);
                // Source scan 4's master scan 3 became scan 2.
                Assert.Equal(2, (int)copy.GetTrailerExtraValues(3)[1]);
                // The copy keeps the one status log entry and the error log.
                Assert.Equal(1, copy.RunHeaderEx.StatusLogCount);
                Assert.Equal("Spray unstable", copy.GetErrorLogItem(0).Message);
            }
        }

        [Fact]
        public void ExportScanSliceKeepsOnlyTheMassRanges()
        {
            string source = WriteSource();
            string export = Path.Combine(_folder, "slice.raw");

            using (var raw = RawFileReaderAdapter.FileFactory(source))
            {
                // Only scan 3 is kept, and only its peaks between 740 and 760.
                Assert.True(raw.ExportScanSliceToRawFile(export, new[] { 3 }, new IRangeAccess[] { new Range(740, 760) }));
            }

            using (var copy = RawFileReaderAdapter.FileFactory(export))
            {
                copy.SelectInstrument(Device.MS, 1);
                Assert.Equal(new[] { 750.4 }, copy.GetCentroidStream(1, false).Masses);
                // The TIC is 2000, the one kept peak, not scan 3's written TIC of 5000 (3000 +
                // 2000).
                Assert.Equal(2000.0, copy.GetScanStatsForScanNumber(1).TIC);
            }
        }

        [Fact]
        public void ExportAveragedScansWritesTheMeanScan()
        {
            string source = WriteSource();
            string export = Path.Combine(_folder, "average.raw");

            using (var raw = RawFileReaderAdapter.FileFactory(source))
            {
                // The two MS1 scans are averaged into one scan of the copy.
                Assert.True(raw.ExportAveragedScansToRawFile(export, new List<int> { 1, 3 }));
            }

            using (var copy = RawFileReaderAdapter.FileFactory(export))
            {
                copy.SelectInstrument(Device.MS, 1);
                Assert.Equal(1, copy.RunHeaderEx.LastSpectrum);
                // Scan 1 has 1000 at 500.02 and scan 3 has 3000 there.
                var centroids = copy.GetCentroidStream(1, false);
                // (1000 + 3000) / 2 = 2000 at 500.02.
                Assert.Equal(2000.0, centroids.Intensities[0], 6);
            }
        }

        [Fact]
        public void ExportAveragedAndSubtractedScansRemovesTheBackground()
        {
            string source = WriteSource();
            string export = Path.Combine(_folder, "subtracted.raw");

            using (var raw = RawFileReaderAdapter.FileFactory(source))
            {
                // Scan 3 is the foreground and scan 1 the background that is subtracted from it.
                Assert.True(raw.ExportAveragedAndSubtractedScansToRawFile(export, new List<int> { 3 }, new List<int> { 1 }));
            }

            using (var copy = RawFileReaderAdapter.FileFactory(export))
            {
                copy.SelectInstrument(Device.MS, 1);
                var centroids = copy.GetCentroidStream(1, false);
                // 500.02: 3000 - 1000; 750.40: 2000 - 2000 is gone.
                Assert.Equal(new[] { 500.02 }, centroids.Masses);
                Assert.Equal(2000.0, centroids.Intensities[0], 6);
            }
        }

        [Fact]
        public void CreateMassSpecWriterRefusesMissingFile()
        {
            // The device writer is refused a path with no raw file on it.
            Assert.Throws<ArgumentException>(() => DeviceWriterFactory.CreateMassSpecWriter(Path.Combine(_folder, "missing.raw")));
        }

        [Fact]
        public void CombinedAveragingNeedsScanGroups()
        {
            string source = WriteSource();
            using (var raw = RawFileReaderAdapter.FileFactory(source))
            {
                // An empty list of scan groups is refused before anything is written.
                Assert.Throws<ArgumentException>(() => raw.ExportCombinedAveragedScansToRawFile(
                    Path.Combine(_folder, "combined.raw"), new List<List<int>>(), null));
            }
        }

        /// <summary>Writes the 4-scan source file through 014's factories.</summary>
        private string WriteSource()
        {
            // Every call writes the same path; each test calls this once in its own folder.
            string path = Path.Combine(_folder, "source.raw");
            string method = Path.Combine(_folder, "method.txt");
            File.WriteAllText(method, "Spray voltage 3.5 kV\n");

            // The writer is disposed only after the device data is written and the final save is
            // done.
            using (var writer = RawFileWriterFactory.GetRawFileWriter(path, false))
            {
                Assert.False(writer.IsError);
                writer.UpdateFileHeader(new FileHeader { WhoCreatedId = "tester", WhoModifiedId = "tester", FileType = FileType.RawFile });
                writer.UpdateSequenceRow(new SampleInformation { SampleId = "S1", SampleName = "Ubiquitin", RowNumber = 1, RawFileName = path });
                writer.StoreInstrumentMethod(method, new[] { "Orbitrap" }, new[] { "Orbitrap MS" }, true);
                // Saving here puts the file on disk before CreateMassSpecWriter opens it by name;
                // the missing-file test shows that a path with no file is refused.
                writer.SaveRawFile(true);

                using (var ms = DeviceWriterFactory.CreateMassSpecWriter(writer.RawFileName))
                {
                    // The order of the trailer items matters: trailer values are written by
                    // position, and readers take index 0 as the charge and index 1 as the master
                    // scan.
                    var headers = new MassSpecGenericHeaders
                    {
                        StatusLogHeader = new IHeaderItem[] { new HeaderItem("Vacuum (Torr):", GenericDataTypes.DOUBLE, 3, true) },
                        TrailerExtraHeader = new IHeaderItem[]
                        {
                            new HeaderItem("Charge State:", GenericDataTypes.LONG, 0, false),
                            new HeaderItem("Master Scan Number:", GenericDataTypes.LONG, 0, false)
                        },
                        TuneHeader = new IHeaderItem[] { new HeaderItem("Spray Voltage (kV):", GenericDataTypes.DOUBLE, 2, false) }
                    };
                    var runInfo = new MassSpecRunHeaderInfo { ExpectedRunTime = 1, MassResolution = 0.5, Precision = 2, Comment1 = "test", Comment2 = "" };
                    // PrepareForRun must succeed before any log or scan data is written.
                    Assert.True(ms.PrepareForRun(new InstrumentData { Name = "Orbitrap", Model = "Orbitrap Fusion", SerialNumber = "FSN1" }, headers, runInfo, null));
                    // The logs are written before the scans: a status entry at time 0.0, tune
                    // data, then an error at 0.25.
                    ms.WriteStatusLog(0.0, new object[] { 1.5e-10 });
                    ms.WriteTuneData(new object[] { 3.5 });
                    ms.WriteErrorLog(0.25f, "Spray unstable");

                    for (int scan = 1; scan <= 4; scan++)
                    {
                        // Even scans (2 and 4) are MS2 and odd scans (1 and 3) are MS1.
                        bool ms2 = scan % 2 == 0;
                        // Only scan 3 has 3000 at 500.02 instead of 1000; the averaging and
                        // subtraction tests rely on that difference.
                        double scale = scan == 3 ? 3 : 1;
                        var centroids = new CentroidStream();
                        centroids.SetLabelPeaks(new[]
                        {
                            new LabelPeak { Mass = 500.02, Intensity = 1000 * scale, Noise = 10, Resolution = 60000 },
                            new LabelPeak { Mass = 750.4, Intensity = 2000, Noise = 10, Resolution = 50000, Charge = 2 }
                        });
                        var filter = FilterParserFactory.CreateFilterParser().GetFilterFromString(ms2
                            ? "FTMS + c ESI d Full ms2 750.40@hcd30.00 [120.00-2000.00]"
                            : "FTMS + p ESI Full ms [400.00-2000.00]");
                        var profile = new SegmentedScan
                        {
                            Positions = new[] { 500.0, 500.01, 500.02, 500.03, 500.04, 500.05 },
                            Intensities = new[] { 0, 200, 1000 * scale, 200, 0, 0 },
                            SegmentLengths = new[] { 6 },
                            Ranges = new[] { new Range(400, 2000) }
                        };
                        // Start times run 0.1 to 0.4, and the TIC is the sum of the two peaks:
                        // 3000, or 5000 for scan 3.
                        var stats = new ScanStatistics
                        {
                            StartTime = scan * 0.1, TIC = 1000 * scale + 2000, BasePeakMass = 750.4, BasePeakIntensity = 2000,
                            LowMass = ms2 ? 120 : 400, HighMass = 2000, SpectrumPacketType = SpectrumPacketType.FtProfile
                        };
                        // MS2 scans get charge 2 and the scan before them as master scan (2 gets
                        // 1, 4 gets 3); MS1 scans get zeros.
                        Assert.True(ms.WriteTrailerExtraData(new object[] { ms2 ? 2 : 0, ms2 ? scan - 1 : 0 }));
                        Assert.True(ms.WriteInstData(new MsInstrumentData
                        {
                            EventData = new ScanEventBuilder(filter),
                            StatisticsData = stats,
                            ScanData = profile,
                            CentroidData = centroids
                        }));
                    }
                }

                // The final save after all four scans must succeed.
                Assert.True(writer.SaveRawFile(false));
            }

            return path;
        }
    }
}
