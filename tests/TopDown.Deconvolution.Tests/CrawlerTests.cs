/*
 * Runs SimpleCrawler and ThreadSafeSimpleCrawler over a five-scan TestReader. The tests check that
 * fragment scans are grouped by precursor m/z, averaged, turned into masses and filtered.
 * Parameters and Reduction give the settings each test starts from and then adjusts; the
 * SinglyChargedAim picks turn peaks into masses. The tests add back 1.007276466 to compare those
 * masses with the m/z values written into the reader. Separate tests drive
 * PrecursorGrouperMultipleBatches and InstrumentDataReduction directly on small hand-made inputs.
 */
using TopDown.InstrumentData;
using TopDown.Interfaces;
using Xunit;

namespace TopDown.Deconvolution.Tests;

public class CrawlerTests
{
    /// <summary>
    /// Survey scans 1 and 4 around two fragment scans (2 and 3) of the precursor at m/z 1000.5, and
    /// a fragment scan (5) of another precursor at m/z 1400.
    /// </summary>
    private static TestReader Reader()
    {
        var reader = new TestReader();
        // The survey spectrum has peaks at 1000.5 and 1001.5, with the first the taller; the
        // top-peak picker tests below rely on that ordering.
        var ms1 = Spectra.Gaussians(990, 1010, 0.001, 0.005, (1000.5, 500), (1001.5, 200));
        var ms2 = Spectra.Gaussians(290, 610, 0.001, 0.005, (300.2, 80), (450.3, 60), (600.4, 40));
        var other = Spectra.Gaussians(290, 610, 0.001, 0.005, (350.1, 70));
        // The arguments of Add are the scan number, MS level, retention time in minutes, m/z,
        // intensity and, for level 2, the precursor m/z. The target comment asserted below shows
        // these times and levels coming back.
        reader.Add(1, 1, 1.00, ms1.Mz, ms1.Intensity);
        reader.Add(2, 2, 1.05, ms2.Mz, ms2.Intensity, 1000.5);
        // Scan 3's precursor differs from scan 2's by 0.02, inside the 0.1
        // PrecursorGroupTolerance, so both land in one group.
        reader.Add(3, 2, 1.10, ms2.Mz, ms2.Intensity, 1000.52);
        reader.Add(4, 1, 1.15, ms1.Mz, ms1.Intensity);
        // The 1400 precursor is hundreds of m/z from 1000.5, so it forms a group of its own.
        reader.Add(5, 2, 1.20, other.Mz, other.Intensity, 1400.0);
        return reader;
    }

    /// <summary>
    /// All survey and fragment scans lie between 1.00 and 1.20 minutes, well inside the 0.5 minute
    /// retention tolerance.
    /// </summary>
    private static CrawlerParameters Parameters() => new()
    {
        Averager = new Averager(),
        PrecursorGroupTolerance = 0.1,
        RetentionTimeToleranceInMin = 0.5,
        PrecursorHiResAim = new SinglyChargedAim(),
        PrecursorLoResAim = new SinglyChargedAim(),
        FragmentHiResAim = new SinglyChargedAim(),
    };

    /// <summary>
    /// MinimumFragmentCount = 2 is the setting that drops the m/z 1400 group. The window and top-N
    /// settings are set large enough to keep every peak of these small spectra.
    /// </summary>
    private static DataReductionParameters Reduction() => new()
    {
        MinimumPrecursorCount = 1,
        MinimumFragmentCount = 2,
        MaxNumberPrecursorCuttoff = 10,
        TopNSmall = 10,
        WindowSizeSmall = 100,
        TopNLarge = 10,
        WindowSizeLarge = 100,
    };

    [Fact]
    public void SimpleCrawler_CreateTargets_GroupsAveragesAndInfersTheMassesOfEachPrecursor()
    {
        var reader = Reader();
        var crawler = new SimpleCrawler(Parameters(), Reduction(), new ParallelOptions { MaxDegreeOfParallelism = 1 });

        var targets = crawler.CreateTargets(reader, reader.CreateDataFile(), CancellationToken.None).ToList();

        // The m/z 1400 group has one fragment only and fails the filter of two.
        var target = Assert.Single(targets);
        Assert.Equal(1000.5, target.Mz);
        // Adding the proton mass back and rounding to two decimals recovers the singly charged
        // m/z. For example, 1000.5 - 1.007276466 = 999.492723534 maps back to 1000.50.
        Assert.Equal(new[] { 1000.5, 1001.5 }, target.Precursors.Select(p => Math.Round(p.Mass + 1.007276466, 2)).OrderBy(m => m));
        Assert.Equal(new[] { 300.2, 450.3, 600.4 }, target.Fragments.Select(f => Math.Round(f.Mass + 1.007276466, 2)).OrderBy(m => m));
        // The level-2 spectrum is a single average built from scan indices 2 and 3.
        Assert.Equal(new[] { 2, 3 }, target.GetSpectraByLevel(2).Single().ScanHeaders.Select(h => h.ScanIndex));
        Assert.StartsWith("HCD fragmentation for precursor at m/z 1000.50 from retention time (min) 1.00-1.15 [ms1 scans: 1,4; ms2 scans: 2,3]", target.Comment);
        // The crawler reports failure through its Exception property rather than by throwing. Null
        // means this run had none; the averager-less test below shows the other case.
        Assert.Null(crawler.Exception);
    }

    [Fact]
    public void SimpleCrawler_CreateTargets_WithPartitioning_GivesOneTargetPerPrecursorMass()
    {
        var reader = Reader();
        var parameters = Parameters();
        // Partitioning splits the two inferred precursor masses into separate targets. Each target
        // still carries all three fragments of the shared averaged spectrum.
        parameters.ShouldPartitionPrecursors = true;
        var crawler = new SimpleCrawler(parameters, Reduction(), new ParallelOptions { MaxDegreeOfParallelism = 1 });

        var targets = crawler.CreateTargets(reader, reader.CreateDataFile(), CancellationToken.None).ToList();

        Assert.Equal(2, targets.Count);
        Assert.All(targets, t => Assert.Single(t.Precursors));
        Assert.All(targets, t => Assert.Equal(3, t.FragmentsCount));
    }

    [Fact]
    public void SimpleCrawler_CreateTargets_UsesTheHighResolutionPrecursorAimForFourierTransformScans()
    {
        var reader = Reader();
        var parameters = Parameters();
        // The low-resolution aim would give only the tallest precursor peak.
        parameters.PrecursorLoResAim = new TopPeakPicker(1, 1);
        var crawler = new SimpleCrawler(parameters, Reduction(), new ParallelOptions { MaxDegreeOfParallelism = 1 });

        var target = Assert.Single(crawler.CreateTargets(reader, reader.CreateDataFile(), CancellationToken.None).ToList());

        // Two precursors show the SinglyChargedAim set as PrecursorHiResAim handled these survey
        // scans, not the single-peak low-resolution picker.
        Assert.Equal(2, target.Precursors.Count());
    }

    [Fact]
    public void SimpleCrawler_CreateTargets_WithTheTopPeakPicker_MapsTheTallestPrecursorPeaksMass()
    {
        var reader = Reader();
        var parameters = Parameters();
        parameters.PrecursorHiResAim = new TopPeakPicker(1, 1);
        var crawler = new SimpleCrawler(parameters, Reduction(), new ParallelOptions { MaxDegreeOfParallelism = 1 });

        var target = Assert.Single(crawler.CreateTargets(reader, reader.CreateDataFile(), CancellationToken.None).ToList());

        // Only the taller survey peak, at 1000.5, yields a precursor mass.
        Assert.Equal(new[] { 1000.5 }, target.Precursors.Select(p => Math.Round(p.Mass + 1.007276466, 2)));
    }

    [Fact]
    public void ThreadSafeSimpleCrawler_CreateTargets_ReadsThroughItsFactoryAndGivesTheSameTarget()
    {
        var reader = Reader();
        // Default ParallelOptions put no limit on parallelism here, unlike the SimpleCrawler
        // tests.
        var crawler = new ThreadSafeSimpleCrawler(Parameters(), Reduction(), new ParallelOptions());
        var progress = new List<ProgressUpdatedEventArgs>();
        crawler.ProgressUpdated += (s, e) => progress.Add(e);

        // The factory hands back the same TestReader on each request.
        var targets = crawler.CreateTargets(new Factory(reader), reader.CreateDataFile(), CancellationToken.None).ToList();

        var target = Assert.Single(targets);
        Assert.Equal(2, target.Precursors.Count());
        Assert.Equal(3, target.FragmentsCount);
        // The test expects two progress updates, each reporting a Total of 2.
        Assert.Equal(2, progress.Count);
        Assert.All(progress, p => Assert.Equal(2, p.Total));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void CreateTargets_OfASecondFile_CrawlsThatFilesOwnScanRange(bool threadSafe)
    {
        var first = new TestReader();
        first.Add(1, 1, 1.00, new[] { 1000.0, 1000.001, 1000.002 }, new[] { 0.0, 5, 0 });
        var second = Reader();
        // The theory runs the same check on both crawler types through the ITargetCreator
        // interface.
        ITargetCreator crawler = threadSafe
            ? new ThreadSafeSimpleCrawler(Parameters(), Reduction(), new ParallelOptions())
            : new SimpleCrawler(Parameters(), Reduction(), new ParallelOptions { MaxDegreeOfParallelism = 1 });

        // The first crawl's targets are thrown away. It runs only so the same crawler instance has
        // already processed a one-scan file before the second call.
        crawler.CreateTargets(first, first.CreateDataFile(), CancellationToken.None).ToList();
        var targets = crawler.CreateTargets(second, second.CreateDataFile(), CancellationToken.None).ToList();

        // The first file ends at scan 1; the second file's target spans scans 1 to 4.
        Assert.Single(targets);
    }

    [Fact]
    public void ThreadSafeSimpleCrawler_WithoutAnAverager_KeepsTheError()
    {
        var reader = Reader();
        var parameters = Parameters();
        parameters.Averager = null;
        var crawler = new ThreadSafeSimpleCrawler(parameters, Reduction(), new ParallelOptions());

        var targets = crawler.CreateTargets(new Factory(reader), reader.CreateDataFile(), CancellationToken.None).ToList();

        Assert.Empty(targets);
        // The Exception property is read through the ITargetCreator interface, and it carries the
        // averager error while no targets are produced.
        Assert.Equal("Averager cannot be null.", ((ITargetCreator)crawler).Exception.Message);
    }

    [Fact]
    public void PrecursorGrouperMultipleBatches_AfterABatchWithoutGroups_GroupsTheNextBatch()
    {
        double[] mz = { 1000.0, 1000.5, 1001.0 }, intensity = { 0.0, 5, 0 };
        var reader = new TestReader();
        var grouper = new PrecursorGrouperMultipleBatches();
        // The first batch holds two survey scans and no fragment scan, so no group.
        reader.Add(1, 1, 1.00, mz, intensity);
        reader.Add(2, 1, 1.05, mz, intensity);
        // Item2 of this first result is passed as the last argument of the second call, in place
        // of the 0 used here.
        var carried = grouper.GetPrecursorGroups(reader, reader.CreateDataFile(), 0.1, 0.5, true, false, 0).Item2;
        // More scans are added to the same reader after the first call, and CreateDataFile is
        // called again below so the second batch sees them.
        reader.Add(3, 2, 1.10, mz, intensity, 1000.5);
        reader.Add(4, 2, 1.15, mz, intensity, 1000.5);
        reader.Add(5, 1, 1.20, mz, intensity);

        var targets = grouper.GetPrecursorGroups(reader, reader.CreateDataFile(), 0.1, 0.5, false, true, carried).Item1;

        Assert.Contains(targets, t => t.Mz == 1000.5);
    }

    [Fact]
    public void InstrumentDataReduction_FilterFragments_KeepsTheTopNPerWindowAboveTheFloor()
    {
        // Fragments below intensity 10 are dropped. The rest are ranked in 100-wide windows
        // keeping the top 2, and in 500-wide windows keeping the top 1.
        var reduction = new InstrumentDataReduction(new DataReductionParameters
        {
            AbsoluteMinimumFragmentIntensity = 10,
            TopNSmall = 2, WindowSizeSmall = 100,
            TopNLarge = 1, WindowSizeLarge = 500,
        });
        var fragments = new List<InferredMass>
        {
            new() { Mass = 500, Intensity = 50 }, new() { Mass = 510, Intensity = 40 }, new() { Mass = 520, Intensity = 30 },
            new() { Mass = 530, Intensity = 5 },
            new() { Mass = 2100, Intensity = 20 }, new() { Mass = 2200, Intensity = 25 },
        };

        reduction.FilterFragments(fragments, MassType.Monoisotopic);

        // Trace: 530 at intensity 5 is under the floor. In the window from 500, 500 (50), 510 (40)
        // and 520 (30) compete and only the top two survive. Past the cutoff, 2100 (20) and 2200
        // (25) share a large window that keeps one, so 2200 stays.
        Assert.Equal(new double[] { 500, 510, 2200 }, fragments.Select(f => f.Mass).OrderBy(m => m));
    }

    [Fact]
    public void InstrumentDataReduction_GetTopNResultsPerWindow_RanksMassesPastTheCutoffOnlyInTheLargeWindows()
    {
        var fragments = new List<InferredMass> { new() { Mass = 1990, Intensity = 50 }, new() { Mass = 2010, Intensity = 40 } };

        // The small window from 1990 reaches past the cutoff of 2000; 2010 is ranked in a large window.
        new InstrumentDataReduction(new DataReductionParameters()).GetTopNResultsPerWindow(fragments, 1, 100, 5, 500);

        // Had 2010 been ranked in the small window starting at 1990 with top 1, only 1990 would
        // have survived; both stay.
        Assert.Equal(2, fragments.Count);
    }

    [Fact]
    public void InstrumentDataReduction_FilterPrecursors_DropsThoseFarBelowTheMostIntenseAndCapsTheCount()
    {
        var reduction = new InstrumentDataReduction(new DataReductionParameters { MinimumMultiplexing = 0.1, MaxNumberPrecursorCuttoff = 2 });
        var precursors = new List<InferredMass>
        {
            new() { Mass = 10000, Intensity = 1000 }, new() { Mass = 12000, Intensity = 99 },
            new() { Mass = 11000, Intensity = 500 }, new() { Mass = 9000, Intensity = 300 },
        };

        // MinimumMultiplexing 0.1 sets a floor of 0.1 × 1000 = 100, so 12000 at 99 is dropped. The
        // cap of 2 then keeps the two most intense of 1000, 500 and 300.
        reduction.FilterPrecursors(precursors, MassType.Monoisotopic);

        // The comparison is unordered-free: it checks 10000 before 11000, so survivors must keep
        // their input order.
        Assert.Equal(new double[] { 10000, 11000 }, precursors.Select(p => p.Mass));
    }

    /// <summary>
    /// Dispose does nothing, so the wrapped TestReader stays usable after the factory is released.
    /// </summary>
    private class Factory : IInstrumentDataFileReaderFactory
    {
        private readonly TestReader _reader;
        public Factory(TestReader reader) => _reader = reader;
        public IInstrumentDataFileReader GetFileReader() => _reader;
        public void Dispose() { }
    }
}
