/*
 * Builds Thermo raw files with the CommonCore writer and checks that FlatBufferProvider reads each
 * scan's CDMS block back as single ions. WriteRawFile writes one scan carrying an injection-time
 * trailer, mass calibrators, label peaks and, optionally, the binary block from CdmsBlock. The
 * label peaks and the block list the ions in the same order, sorted by m/z. The provider output
 * then goes through the same STORI processing as the .stori tests, so the simulated slopes must
 * come back.
 */
using ThermoFisher.CommonCore.Data;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Data.Interfaces;
using ThermoFisher.CommonCore.RawFileReader;
using ThermoFisher.CommonCore.RawFileReader.Writers;
using TopDown.Cadmium.Transients;
using Xunit;

namespace TopDown.Cadmium.Tests;

public class RawFileTests
{
    /// <summary>
    /// The CDMS block a scan carries: section length, bin width (kHz), transient length, peak count,
    /// then the peaks' frequencies (kHz), their FT sections (real, imaginary floats) and section
    /// offsets.
    /// </summary>
    private static byte[] CdmsBlock(TransientInfo info, IList<FTPeak> peaks)
    {
        using var stream = new MemoryStream();
        using var writer = new BinaryWriter(stream);
        writer.Write(2); // subsection kind the reader looks for
        // Every peak's section is assumed to have the first peak's length, and the list must not
        // be empty.
        writer.Write(peaks[0].FTSection.Section.Length);
        writer.Write(info.DeltaFrequencyKhz);
        writer.Write(info.TransientSize);
        writer.Write(peaks.Count);
        // BinaryWriter writes the fields back to back with no separators, so moving or retyping
        // any write shifts every later field.
        foreach (var peak in peaks)
            writer.Write(peak.Hz / 1000f);
        foreach (var peak in peaks)
        {
            // Each complex value becomes two 4-byte floats, real part first.
            foreach (var value in peak.FTSection.Section)
            {
                writer.Write((float)value.Real);
                writer.Write((float)value.Imaginary);
            }
        }
        foreach (var peak in peaks)
            writer.Write(peak.FTSectionOffset);
        // Flushing before ToArray makes sure every buffered byte reaches the stream.
        writer.Flush();
        return stream.ToArray();
    }

    private static string WriteRawFile(TransientInfo info, double injectionTimeMs, bool withCdms)
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory("cadmium").FullName, "cdms.raw");
        // One sorted list feeds both the label peaks and the CDMS block, so both give the ions in
        // the same m/z order.
        var peaks = info.Peaks.OrderBy(p => p.Mz).ToList();
        using (IRawFileWriter file = RawFileWriterAdapter.GetRawFileWriter(path, false))
        using (IMassSpecDeviceWriter ms = DeviceWriterAdapter.CreateMassSpecDeviceWriter(path, SpectrumPacketType.ProfileSpectrum))
        {
            var headers = new MassSpecGenericHeaders
            {
                TrailerExtraHeader = new IHeaderItem[] { new HeaderItem("Ion Injection Time (ms):", GenericDataTypes.DOUBLE, 4, false) }
            };
            Assert.True(ms.PrepareForRun(null, headers, null, null));
            var scanEvent = new ScanEventBuilder(FilterParserFactory.CreateFilterParser().GetFilterFromString("FTMS + p ESI Full ms [400.00-2000.00]"));
            // Calibrators in order 0, 0, CalB, CalC, taken from the simulated transient.
            foreach (var calibrator in new[] { 0, 0, info.CalB, info.CalC })
                scanEvent.AddMassCalibrator(calibrator);
            // Label peaks at the ions' m/z, signal to noise (intensity - baseline) / (noise - baseline) = 50.
            var centroids = new CentroidStream();
            centroids.SetLabelPeaks(peaks.Select(p => new LabelPeak { Mass = p.Mz, Intensity = 501, Noise = 11, Baseline = 1, Resolution = 100000 }).ToArray());
            Assert.True(ms.WriteTrailerExtraData(new object[] { injectionTimeMs }));
            Assert.True(ms.WriteInstData(new MsInstrumentData
            {
                EventData = scanEvent,
                StatisticsData = new ScanStatistics { StartTime = 0.1, TIC = 1000, LowMass = 400, HighMass = 2000 },
                CentroidData = centroids,
                ExtendedData = withCdms ? new IDataSegment[] { new DataSegment(524288, CdmsBlock(info, peaks)) } : null
            }));
        }
        // Both writers are disposed at the end of the using block, before the path goes to the
        // reader.
        return path;
    }

    [Fact]
    public void RawFileProviderGivesTheScansCdmsPeaksAsSingleIons()
    {
        var simulated = CadmiumSimulation.Simulate(1, (12000, 10), (12000, 15));
        var provider = FlatBufferProvider.CreateFromRawFile(new FileInfo(WriteRawFile(simulated.TransientInfo, 250, true)));
        // Run first, so an unusable file fails before any processing starts.
        provider.ConfirmValidData();

        var ions = new TransientDirectoryProcessor().ProcessDirectory(provider, new StoriBytesReader(), CadmiumSimulation.StoriProcessor(),
            po: new ParallelOptions { MaxDegreeOfParallelism = 1 }).OrderBy(i => i.Mz).ToList();

        Assert.Equal(1, provider.GetFileCount());
        Assert.Equal(2, ions.Count);
        // In m/z order, the charge-15 ion (≈ 801) comes before the charge-10 ion (≈ 1201).
        Assert.Equal(CadmiumSimulation.MzFor(12000, 15), ions[0].Mz, 0.01);
        // Expected slopes are 15 × 500000 = 7.5e6 and 10 × 500000 = 5e6, each allowed 10%.
        Assert.Equal(CadmiumSimulation.SlopePerCharge * 15, ions[0].Slope, CadmiumSimulation.SlopePerCharge * 0.15);
        Assert.Equal(CadmiumSimulation.SlopePerCharge * 10, ions[1].Slope, CadmiumSimulation.SlopePerCharge * 0.1);
        // An injection time of 250 ms gives 1 / 0.25 s = 4.
        Assert.All(ions, i => Assert.Equal(4, i.InverseInjectionTimeSeconds, 1e-9));
    }

    [Fact]
    public void RawFileWithoutCdmsDataIsRefused()
    {
        var simulated = CadmiumSimulation.Simulate(1, (12000, 10));
        var provider = FlatBufferProvider.CreateFromRawFile(new FileInfo(WriteRawFile(simulated.TransientInfo, 250, false)));

        Assert.Throws<StoriBytesProviderException>(() => provider.ConfirmValidData());
    }
}
