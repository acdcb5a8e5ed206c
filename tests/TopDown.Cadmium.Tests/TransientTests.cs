/*
 * Builds simulated Cadmium transients with CadmiumSimulation and writes them as .stori files into
 * a folder or zip archive. It then reads them back through StoriBytesReader, the two transient
 * processors and TransientDirectoryProcessor, and asserts on the peaks and ions that come out. A
 * ThresholdAggregator is handed to whichever stage should do the rejecting (processor, reader or
 * directory processor). The tests then read its per-ThresholdEvent counts to check that a dropped
 * item was counted for the expected reason, not just lost.
 */
using TopDown.Cadmium.Transients;
using Xunit;

namespace TopDown.Cadmium.Tests;

public class TransientTests
{
    /// <summary>
    /// A MaxDegreeOfParallelism of 1 lets the parallel work these options reach run only one task
    /// at a time. It is passed to each ProcessDirectory call and to the multi-ion filter in this
    /// class.
    /// </summary>
    private static readonly ParallelOptions Serial = new() { MaxDegreeOfParallelism = 1 };

    [Fact]
    public void StoriFileWrittenByFlatBufferWriterIsReadBackByStoriBytesReader()
    {
        // Scan number 7 with two entries that share 12000 but differ in charge (10 and 15). The
        // assertions below expect one read-back peak per entry, in the same order.
        var simulated = CadmiumSimulation.Simulate(7, (12000, 10), (12000, 15));
        var folder = CadmiumSimulation.WriteStoriFolder(simulated);

        // The path relies on the writer naming each file after its scan, so scan 7 becomes
        // scan7.stori.
        var read = new StoriBytesReader().ReadFlatBuffer(Path.Combine(folder.FullName, "scan7.stori"));

        Assert.Equal(7, read.ScanNumber);
        Assert.Equal(CadmiumSimulation.Samples, read.TransientSize);
        Assert.Equal(2, read.Peaks.Count);
        for (int i = 0; i < 2; i++)
        {
            var written = simulated.TransientInfo.Peaks[i];
            // The third argument is an absolute tolerance, so the m/z may differ by up to 0.01
            // after the flat-buffer round trip.
            Assert.Equal(written.Mz, read.Peaks[i].Mz, 0.01);
            Assert.Equal(written.FTSectionOffset, read.Peaks[i].FTSectionOffset);
            Assert.Equal(written.FTSection.Section.Length, read.Peaks[i].FTSection.Section.Length);
            // The apex index is a fractional position and is allowed to move by up to half a
            // sample.
            Assert.Equal(written.FTSection.ApexIndex, read.Peaks[i].FTSection.ApexIndex, 0.5);
            // The tolerance scales with the value itself, allowing one part per million at sample
            // 64 whatever the magnitude's size. This also needs each section to hold at least 65
            // samples.
            Assert.Equal(written.FTSection.Section[64].Magnitude, read.Peaks[i].FTSection.Section[64].Magnitude, written.FTSection.Section[64].Magnitude * 1e-6);
        }
    }

    [Fact]
    public void StoriTransientProcessorTurnsSimulatedTransientsIntoSingleIonsWithChargeProportionalSlopes()
    {
        // Two scans go into one folder: scan 1 carries charges 10 and 15, and scan 2 carries
        // charge 12, so three ions are expected in all.
        var folder = CadmiumSimulation.WriteStoriFolder(
            CadmiumSimulation.Simulate(1, (12000, 10), (12000, 15)),
            CadmiumSimulation.Simulate(2, (12000, 12)));

        var ions = new TransientDirectoryProcessor().ProcessDirectory(FlatBufferProvider.CreateFromDirectory(folder),
            new StoriBytesReader(), CadmiumSimulation.StoriProcessor(), po: Serial).ToList();

        Assert.Equal(3, ions.Count);
        foreach (var (scan, charge) in new[] { (1, 10), (1, 15), (2, 12) })
        {
            // Assert.Single with a predicate fails on both a missing ion and a duplicate, so each
            // scan and charge pair must yield exactly one ion within 0.01 m/z.
            var ion = Assert.Single(ions, i => i.ScanNumber == scan && Math.Abs(i.Mz - CadmiumSimulation.MzFor(12000, charge)) < 0.01);
            // The expected slope grows linearly with charge, with a 1% tolerance. For example,
            // charge 15 expects 15 × SlopePerCharge, give or take 0.15 × SlopePerCharge.
            Assert.Equal(CadmiumSimulation.SlopePerCharge * charge, ion.Slope, CadmiumSimulation.SlopePerCharge * charge * 0.01);
            Assert.True(ion.RSquared > 0.99);
        }
    }

    [Fact]
    public void SincTransientProcessorTurnsSimulatedTransientsIntoSingleIons()
    {
        var folder = CadmiumSimulation.WriteStoriFolder(CadmiumSimulation.Simulate(1, (12000, 10), (12000, 15)));
        var parameters = new SincTransientProcessor.Parameters();
        // Vectorize is switched off before BuildKernel runs, because the same parameters object
        // feeds both the kernel and the processor.
        parameters.SetParameter(SincTransientProcessor.Parameters.Vectorize, false);
        var processor = new SincTransientProcessor(parameters, SincTransientProcessor.BuildKernel(parameters));

        // Both ions share 12000, so sorting by ascending m/z puts the charge 15 ion first, which
        // is why ions[0] must have the larger slope.
        var ions = new TransientDirectoryProcessor().ProcessDirectory(FlatBufferProvider.CreateFromDirectory(folder),
            new StoriBytesReader(), processor, po: Serial).OrderBy(i => i.Mz).ToList();

        Assert.Equal(2, ions.Count);
        // The heavier charge gives the larger slope.
        Assert.True(ions[0].Slope > ions[1].Slope);
        Assert.All(ions, i => Assert.True(i.Slope > 0));
    }

    [Fact]
    public void MultiIonEventFilterSplitsDoubleIonsOfTheOnlyMzPeak()
    {
        // One m/z peak of 20 single ions (slope about 5e6) and 3 double ions (about 1e7).
        var ions = Enumerable.Range(0, 23).Select(i => (ISingleIon)new SingleIon(1, 1, i, 1200.1 + i * 1e-5,
            (i < 20 ? 5e6 : 1e7) + (i % 5 - 2) * 5e4)).ToArray();

        // The 23 ions sit within 2.3e-4 m/z of each other, forming a single peak. The jitter (i %
        // 5 - 2) × 5e4 moves each slope by at most ±1e5; for example, i = 21 gives 1e7 - 5e4 =
        // 9.95e6.
        var fixedIons = new MultiIonEventFilter(new MultiIonEventFilter.Parameters()).FindAndFixMultiIonEvents(ions, Serial);

        // 26 = 20 single ions + 3 doubles each split into two products, i.e. 23 - 3 + 6. The next
        // line checks that those 6 products are flagged.
        Assert.Equal(26, fixedIons.Length);
        Assert.Equal(6, fixedIons.Count(i => i.IsMultiIonProduct));
    }

    [Fact]
    public void IonBornAfterMaximumTimeOfBirthIsRejectedAndCounted()
    {
        var aggregator = new ThresholdAggregator();
        // The function of t gives 0 before 0.12 and 1 afterwards, so this ion appears only partway
        // through the transient.
        var simulated = CadmiumSimulation.Simulate(1, new[] { (12000.0, 10, (Func<double, double>)(t => t < 0.12 ? 0.0 : 1.0)) });

        // ProcessTransient is called on the in-memory TransientInfo, so no file is written or
        // read. The aggregator goes to the processor, which is the stage expected to reject the
        // ion.
        var ions = CadmiumSimulation.StoriProcessor(aggregator).ProcessTransient(1, simulated.TransientInfo).ToList();

        Assert.Empty(ions);
        Assert.Equal(1, aggregator.GetCount(ThresholdEvent.FailedMaximumTimeOfBirth));
    }

    [Fact]
    public void PeakBelowTheSignalToNoiseThresholdIsDroppedBeforeItsStoriPlot()
    {
        var aggregator = new ThresholdAggregator();
        var simulated = CadmiumSimulation.Simulate(1, (12000, 10));
        // The signal-to-noise is overwritten on the simulated peak before processing; 2 is
        // expected to fall below the processor's default cutoff.
        simulated.TransientInfo.Peaks[0].SNR = 2;

        var ions = CadmiumSimulation.StoriProcessor(aggregator).ProcessTransient(1, simulated.TransientInfo).ToList();

        Assert.Empty(ions);
        Assert.Equal(1, aggregator.GetCount(ThresholdEvent.FailedSegmentSignalToNoiseCutoff));
    }

    [Fact]
    public void ScanFilterKeepsExcludedScansOutAndCountsTheirPeaks()
    {
        var aggregator = new ThresholdAggregator();
        var folder = CadmiumSimulation.WriteStoriFolder(
            CadmiumSimulation.Simulate(1, (12000, 10)),
            CadmiumSimulation.Simulate(2, (12000, 12), (12000, 15)));

        // Here the aggregator goes to the directory processor, not to the transient processor,
        // because the scan filter is applied at that level.
        var ions = new TransientDirectoryProcessor(aggregator).ProcessDirectory(FlatBufferProvider.CreateFromDirectory(folder),
            new StoriBytesReader(), CadmiumSimulation.StoriProcessor(), scanFilter: new ScanFilter(new[] { 2 }), po: Serial).ToList();

        Assert.All(ions, i => Assert.Equal(1, i.ScanNumber));
        // The count is 2, matching the two peaks of the excluded scan 2, so exclusions are counted
        // per peak rather than per scan.
        Assert.Equal(2, aggregator.GetCount(ThresholdEvent.ScanFilter));
    }
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void MzFilterKeepsOrDropsThePeaksInItsRanges(bool include)
    {
        var aggregator = new ThresholdAggregator();
        var folder = CadmiumSimulation.WriteStoriFolder(CadmiumSimulation.Simulate(1, (12000, 10), (12000, 15)));
        var around15 = CadmiumSimulation.MzFor(12000, 15);
        // The range spans one m/z either side of the charge 15 peak and leaves out the charge 10
        // peak. Include keeps only peaks inside the range; exclude drops them.
        var filter = new MzFilter(include, new[] { new TopDown.Range(around15 - 1, around15 + 1) });

        // Filter and aggregator are given to the reader, so the m/z filter acts while the file is
        // read, before any processing.
        var read = new StoriBytesReader(filter, aggregator).ReadFlatBuffer(Path.Combine(folder.FullName, "scan1.stori"));

        var peak = Assert.Single(read.Peaks);
        Assert.Equal(include ? around15 : CadmiumSimulation.MzFor(12000, 10), peak.Mz, 0.01);
        // Either way exactly one of the two peaks is filtered out, so the MzFilter count is 1 in
        // both cases.
        Assert.Equal(1, aggregator.GetCount(ThresholdEvent.MzFilter));
    }

    [Fact]
    public void ArchiveOfStoriFilesIsReadLikeTheirFolder()
    {
        var folder = CadmiumSimulation.WriteStoriFolder(CadmiumSimulation.Simulate(1, (12000, 10)), CadmiumSimulation.Simulate(2, (12000, 12)));
        var archive = Path.Combine(Directory.CreateTempSubdirectory("cadmium").FullName, "HCD_run.zip");
        // The archive is created outside the folder it packs. ZipFile.CreateFromDirectory without
        // the base-directory flag puts the .stori files at the archive root.
        System.IO.Compression.ZipFile.CreateFromDirectory(folder.FullName, archive);

        // The archive provider is disposable and is disposed at the end of the test by the using
        // declaration.
        using var provider = FlatBufferProvider.CreateFromArchive(new FileInfo(archive));
        var ions = new TransientDirectoryProcessor().ProcessDirectory(provider, new StoriBytesReader(), CadmiumSimulation.StoriProcessor(), po: Serial).ToList();

        Assert.Equal(2, provider.GetFileCount());
        Assert.Equal(new[] { 1, 2 }, ions.Select(i => i.ScanNumber).OrderBy(s => s).ToArray());
        // Both scans are expected to fall into one scan-info range.
        var range = Assert.Single(provider.GetScanInfoRanges());
        Assert.Contains("@HCD", range.ScanFilter);
    }
}
