/*
 * Writes small Bruker-style acquisitions into a temporary directory and checks what TdfReader,
 * TsfReader, NativeTsfReader and BafReader report from them. WriteAcquisition builds the SQLite
 * frame metadata and, through WritePeakFile, a binary peak file beside it; WriteBaf builds an
 * array file and its SQLite cache. The assertions trace values from those tables and peaks through
 * the readers: levels, retention times, precursors, centroid and profile spectra, and
 * chromatograms. A last test supplies PointwiseAverager to check averaging and scan filters.
 */
using SQLite;
using TopDown.IO.Baf;
using TopDown.IO.Tdf;
using TopDown.IO.Tsf;
using TopDown.MassSpectrometry;
using TopDown.SpectralProcessing;
using TopDownProteomics.MassSpectrometry;
using Xunit;

namespace TopDown.Tests;

/// <summary>
/// The Bruker readers over file sets the tests write: the SQLite analysis.tdf / analysis.tsf / BAF cache the
/// readers query, and the peak or array files the native stand-ins (stubs/native) read, in their layouts.
/// </summary>
public class BrukerReaderTests : IDisposable
{
    // m/z = 100 + 0.5 * index in every peak file written here
    const double C0 = 100, C1 = 0.5;

    /// <summary>
    /// A fresh directory per test instance, since xUnit constructs the class once per test.
    /// </summary>
    readonly string _dir = Directory.CreateTempSubdirectory("bruker").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>A peak of a frame: mobility scan, index on the m/z axis, intensity.</summary>
    record Peak(uint Scan, uint Index, float Intensity);

    /// <summary>
    /// Layout: an 8-byte tag, three doubles, the index-axis length, the frame count, a 24-byte
    /// entry per frame, then 12-byte peaks. For the two frames written below, peaks start at 40 + 2
    /// * 24 = 88, and frame 2's at 88 + 4 * 12 = 136.
    /// </summary>
    static void WritePeakFile(string path, uint indexCount, params (long FrameId, Peak[] Peaks)[] frames)
    {
        using var w = new BinaryWriter(File.Create(path));
        w.Write("TDSTAND1"u8.ToArray());
        // The first two doubles are the calibration C0 and C1, so index 10 reads as m/z 100 + 0.5
        // * 10 = 105.
        w.Write(C0);
        w.Write(C1);
        w.Write(0.0);
        w.Write(indexCount);
        w.Write((uint)frames.Length);
        ulong offset = (ulong)(8 + 3 * 8 + 4 + 4 + frames.Length * 24);
        foreach (var (id, peaks) in frames)
        {
            w.Write(id);
            w.Write((uint)peaks.Length);
            // A zero uint pads each frame entry to 24 bytes: 8 for the id, 4 for the count, 4
            // padding, 8 for the offset.
            w.Write(0u);
            w.Write(offset);
            // Each peak takes 12 bytes: uint scan, uint index, float intensity.
            offset += (ulong)(peaks.Length * 12);
        }
        // Peak blocks are written in the same frame order as the table, so the offsets computed
        // above point at them.
        foreach (var (_, peaks) in frames)
        {
            foreach (var p in peaks)
            {
                w.Write(p.Scan);
                w.Write(p.Index);
                w.Write(p.Intensity);
            }
        }
    }

    /// <summary>
    /// Frame 1 (MS1, 60 s, 10 scans): index 10 in scans 1 and 3 (100 + 50), index 20 (200), and a peak in
    /// scan 12 outside the frame's scans. Frame 2 (MS/MS at 120 s, precursor 150, width 2, charge 2): index 4 (40).
    /// </summary>
    string WriteAcquisition(string metadataName, string peakFileName, bool withScanCount, bool hasProfile = true)
    {
        var path = Path.Combine(_dir, metadataName);
        using (var conn = new SQLiteConnection(path))
        {
            // Only the TDF layout gets a NumScans column, fixed at 10; the TSF layout has no scan
            // count, so TSF readers cannot drop peaks by scan.
            conn.Execute("CREATE TABLE Frames (Id INTEGER PRIMARY KEY, Time REAL, " + (withScanCount ? "NumScans INTEGER, " : "") +
                         "NumPeaks INTEGER, MsMsType INTEGER, ScanMode INTEGER, MaxIntensity REAL, SummedIntensities REAL)");
            conn.Execute("CREATE TABLE GlobalMetadata (Key TEXT PRIMARY KEY, Value TEXT)");
            conn.Execute("CREATE TABLE FrameMsMsInfo (Frame INTEGER PRIMARY KEY, Parent INTEGER, TriggerMass REAL, IsolationWidth REAL, PrecursorCharge INTEGER, CollisionEnergy REAL)");
            var insert = withScanCount
                ? "INSERT INTO Frames (Id, Time, NumScans, NumPeaks, MsMsType, ScanMode, MaxIntensity, SummedIntensities) VALUES (?, ?, 10, ?, ?, 1, ?, ?)"
                : "INSERT INTO Frames (Id, Time, NumPeaks, MsMsType, ScanMode, MaxIntensity, SummedIntensities) VALUES (?, ?, ?, ?, 1, ?, ?)";
            // Frame 1: 60 s, MsMsType 0, maximum 200 and sum 350, which are the values the
            // chromatograms report. NumPeaks is 2 though four peaks are written to the file.
            conn.Execute(insert, 1, 60.0, 2, 0, 200.0, 350.0);
            conn.Execute(insert, 2, 120.0, 1, 2, 40.0, 40.0);
            // Frame 2's precursor comes from this row: parent frame 1, trigger m/z 150, isolation
            // width 2, charge 2.
            conn.Execute("INSERT INTO FrameMsMsInfo VALUES (?, ?, ?, ?, ?, ?)", 2, 1, 150.0, 2.0, 2, 20.0);
            conn.Execute("INSERT INTO GlobalMetadata VALUES (?, ?)", "HasLineSpectra", "1");
            conn.Execute("INSERT INTO GlobalMetadata VALUES (?, ?)", "HasProfileSpectra", hasProfile ? "1" : "0");
        }

        // An index axis of 24 points is why profiles have 24 points, ending at m/z 100 + 0.5 * 23
        // = 111.5.
        WritePeakFile(Path.Combine(_dir, peakFileName), 24,
            (1, new[] { new Peak(1, 10, 100), new Peak(2, 20, 200), new Peak(3, 10, 50), new Peak(12, 22, 999) }),
            (2, new[] { new Peak(0, 4, 40) }));
        return path;
    }

    /// <summary>Writes the BAF array storage (analysis.baf) and its SQLite cache (analysis.sqlite).</summary>
    string WriteBaf()
    {
        // Array ids are what the Spectra rows reference: spectrum 1 uses 1 and 2 for its line m/z
        // and intensity and 3 and 4 for its profile; spectrum 2 uses 5 to 8.
        var arrays = new (ulong Id, double[] Values)[]
        {
            (1, new[] { 500.25, 600.5 }), (2, new[] { 10.0, 30.0 }),
            (3, new[] { 500.0, 500.25, 500.5 }), (4, new[] { 1.0, 10.0, 1.0 }),
            (5, new[] { 700.0 }), (6, new[] { 5.0 }),
            (7, new[] { 699.75, 700.0 }), (8, new[] { 2.0, 5.0 }),
        };
        var bafPath = Path.Combine(_dir, "analysis.baf");
        using (var w = new BinaryWriter(File.Create(bafPath)))
        {
            w.Write("BAFSTND1"u8.ToArray());
            w.Write((ulong)arrays.Length);
            // Values start after a 16-byte header (tag and count) and a 24-byte entry per array:
            // 16 + 8 * 24 = 208.
            ulong offset = (ulong)(16 + arrays.Length * 24);
            foreach (var (id, values) in arrays)
            {
                w.Write(id);
                w.Write((ulong)values.Length);
                w.Write(offset);
                offset += (ulong)(values.Length * 8);
            }
            foreach (var (_, values) in arrays)
                foreach (var v in values)
                    w.Write(v);
        }

        using var conn = new SQLiteConnection(Path.Combine(_dir, "analysis.sqlite"));
        conn.Execute("CREATE TABLE AcquisitionKeys (Id INTEGER PRIMARY KEY, MsLevel INTEGER)");
        conn.Execute("CREATE TABLE Spectra (Id INTEGER PRIMARY KEY, Rt REAL, AcquisitionKey INTEGER, MaxIntensity REAL, SumIntensity REAL, " +
                     "LineMzId INTEGER, LineIntensityId INTEGER, ProfileMzId INTEGER, ProfileIntensityId INTEGER)");
        // MsLevel is stored as 0 and 1, while the reader reports levels 1 and 2.
        conn.Execute("INSERT INTO AcquisitionKeys VALUES (?, ?)", 1, 0);
        conn.Execute("INSERT INTO AcquisitionKeys VALUES (?, ?)", 2, 1);
        // Rt is in seconds; the reader gives 30 s as retention time 0.5 and 90 s as 1.5, i.e.
        // divided by 60.
        conn.Execute("INSERT INTO Spectra VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?)", 1, 30.0, 1, 30.0, 40.0, 1, 2, 3, 4);
        conn.Execute("INSERT INTO Spectra VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?)", 2, 90.0, 2, 5.0, 5.0, 5, 6, 7, 8);
        return bafPath;
    }

    /// <summary>
    /// Both frames appear, numbered 1 and 2. Their times come from 60 s and 120 s, the TIC from
    /// SummedIntensities and the base-peak chromatogram from MaxIntensity.
    /// </summary>
    static async Task AssertFrameChromatograms(IInstrumentDataFileReaderExtended reader)
    {
        var tic = await reader.GetTotalIonChromatogram();
        var bpc = await reader.GetBasePeakChromatogram();
        Assert.Equal(new[] { 1, 2 }, tic.GetScanNumbers());
        Assert.Equal(new[] { 1.0, 2.0 }, tic.GetTimes());
        Assert.Equal(new[] { 350.0, 40.0 }, tic.GetIntensities());
        Assert.Equal(new[] { 200.0, 40.0 }, bpc.GetIntensities());
    }

    [Fact]
    public async Task TdfReader_GivesScansCentroidAndProfileDataAndChromatograms()
    {
        using var reader = new TdfReader(WriteAcquisition("analysis.tdf", "analysis.tdf_bin", withScanCount: true));

        var infos = await reader.GetScanInfos().ToListAsync();
        Assert.Equal(new[] { 1, 2 }, infos.Select(i => i.Level));
        Assert.Equal(new double?[] { 1.0, 2.0 }, infos.Select(i => i.RetentionTime));
        var precursor = Assert.Single(infos[1].Precursors);
        Assert.Equal(150.0, precursor.MonoisotopicMz);
        Assert.Equal(2, precursor.Charge);
        // The width comes from the FrameMsMsInfo row for frame 2.
        Assert.Equal(2.0, await reader.GetIsolationWindowWidth(2));

        // peaks of one index summed over the frame's scans 0..9; the peak in scan 12 lies outside them
        var scans = await reader.GetCentroidScans().ToListAsync();
        // Indices 10 and 20 calibrate to 105 and 110; index 10's intensity is 100 + 50 from scans
        // 1 and 3.
        Assert.Equal(new[] { 105.0, 110.0 }, scans[0].Spectrum.GetMz());
        Assert.Equal(new[] { 150.0, 200.0 }, scans[0].Spectrum.GetIntensity());
        // Frame 2's single peak at index 4: 100 + 0.5 * 4 = 102.
        Assert.Equal(new[] { 102.0 }, scans[1].Spectrum.GetMz());

        // HasProfileSpectra 1: the profile spans the index axis, summed over the frame's scans 0..9
        var profile = (await reader.GetProfileScanInfo(1)).Spectrum;
        Assert.Equal(24, profile.Length);
        Assert.Equal(new[] { 150.0, 200.0 }, new[] { profile.GetIntensity()[10], profile.GetIntensity()[20] });
        // The total is 150 + 200; the scan-12 peak of 999 is not included.
        Assert.Equal(350.0, profile.GetIntensity().Sum());
        // each point's m/z is the calibration at its index
        Assert.Equal(Enumerable.Range(0, 24).Select(i => C0 + C1 * i), profile.GetMz());
        await AssertFrameChromatograms(reader);
    }

    [Fact]
    public async Task TsfReader_GivesScansCentroidAndProfileDataAndChromatograms()
    {
        using var reader = new TsfReader(WriteAcquisition("analysis.tsf", "analysis.tsf_bin", withScanCount: false));

        var infos = await reader.GetScanInfos().ToListAsync();
        Assert.Equal(new[] { 1, 2 }, infos.Select(i => i.Level));
        // Half of the isolation width of 2 on the lower side.
        Assert.Equal(1.0, Assert.Single(infos[1].Precursors).IsolationWindowLowerOffset);

        var centroid = (await reader.GetCentroidScans().ToListAsync())[0].Spectrum;
        // With no scan count the scan-12 peak is kept: index 22 gives m/z 111 at intensity 999.
        Assert.Equal(new[] { 105.0, 110.0, 111.0 }, centroid.GetMz());
        Assert.Equal(new[] { 150.0, 200.0, 999.0 }, centroid.GetIntensity());

        // a profile spans the whole index axis: 24 points from m/z 100 in steps of 0.5
        var profile = (await reader.GetProfileScanInfo(1)).Spectrum;
        Assert.Equal(24, profile.Length);
        Assert.Equal(100.0, profile.FirstMz);
        Assert.Equal(111.5, profile.LastMz);
        Assert.Equal(150.0, profile.GetIntensity()[10]);
        // The total is 150 + 200 + 999, since nothing is filtered by scan.
        Assert.Equal(1349.0, profile.GetIntensity().Sum());

        await AssertFrameChromatograms(reader);
    }

    [Fact]
    public async Task TsfReader_WithoutProfileSpectraInMetadata_RefusesProfileData()
    {
        using var reader = new TsfReader(WriteAcquisition("analysis.tsf", "analysis.tsf_bin", withScanCount: false, hasProfile: false));

        // Profile data is refused when HasProfileSpectra is 0, while the centroid still has all
        // three m/z values.
        await Assert.ThrowsAsync<NoProfileSpectrumException>(() => reader.GetProfileScanData(1));
        Assert.Equal(3, (await reader.GetCentroidScanData(1)).Length);
    }

    [Fact]
    public async Task NativeTsfReader_GivesScansCentroidsAndMs1Chromatograms()
    {
        using var reader = new NativeTsfReader(WriteAcquisition("analysis.tsf", "analysis.tsf_bin", withScanCount: false));

        var infos = await reader.GetScanInfos().ToListAsync();
        Assert.Equal(new[] { 1, 2 }, infos.Select(i => i.Level));
        Assert.Equal(2, Assert.Single(infos[1].Precursors).Charge);

        var scan = await reader.GetCentroidScanInfo(1);
        Assert.Equal(new[] { 105.0, 110.0, 111.0 }, scan.Spectrum.GetMz());
        Assert.Equal(new[] { 150.0, 200.0, 999.0 }, scan.Spectrum.GetIntensity());
        // This reader refuses profile data even though the metadata says profiles exist.
        await Assert.ThrowsAsync<NoProfileSpectrumException>(() => reader.GetProfileScanData(1));

        // only MS1 frames make the chromatograms
        var tic = await reader.GetTotalIonChromatogram();
        // Frame 2 is MS/MS, so it is left out and only frame 1's values remain.
        Assert.Equal(new[] { 1 }, tic.GetScanNumbers());
        Assert.Equal(new[] { 350.0 }, tic.GetIntensities());
        Assert.Equal(new[] { 200.0 }, (await reader.GetBasePeakChromatogram()).GetIntensities());
    }

    [Fact]
    public async Task BafReader_GivesScansCentroidAndProfileDataAndChromatograms()
    {
        using var reader = new BafReader(WriteBaf());

        var infos = await reader.GetScanInfos().ToListAsync();
        Assert.Equal(new[] { 1, 2 }, infos.Select(i => i.Level));
        Assert.Equal(new double?[] { 0.5, 1.5 }, infos.Select(i => i.RetentionTime));

        var centroids = await reader.GetCentroidScans().ToListAsync();
        // The centroid comes from the line arrays 1 and 2.
        Assert.Equal(new[] { 500.25, 600.5 }, centroids[0].Spectrum.GetMz());
        Assert.Equal(new[] { 10.0, 30.0 }, centroids[0].Spectrum.GetIntensity());
        var profiles = await reader.GetProfileScans().ToListAsync();
        // Spectrum 2's profile uses arrays 7 and 8.
        Assert.Equal(new[] { 699.75, 700.0 }, profiles[1].Spectrum.GetMz());
        Assert.Equal(new[] { 2.0, 5.0 }, profiles[1].Spectrum.GetIntensity());

        var tic = await reader.GetTotalIonChromatogram();
        Assert.Equal(new[] { 0.5, 1.5 }, tic.GetTimes());
        // The TIC takes the SumIntensity column and the base-peak chromatogram the MaxIntensity
        // column.
        Assert.Equal(new[] { 40.0, 5.0 }, tic.GetIntensities());
        Assert.Equal(new[] { 30.0, 5.0 }, (await reader.GetBasePeakChromatogram()).GetIntensities());
    }

    [Fact]
    public void Readers_WithoutTheirDataFiles_RefuseToOpen()
    {
        // the SQLite metadata is there, the native side finds no peak or array file beside it
        var tdf = Path.Combine(_dir, "analysis.tdf");
        var baf = Path.Combine(_dir, "analysis.baf");
        // The TDF file exists but is zero bytes, and neither a TSF nor a BAF file is written at
        // all.
        File.WriteAllBytes(tdf, Array.Empty<byte>());
        Assert.Throws<InvalidDataException>(() => new TdfReader(tdf));
        Assert.Throws<InvalidDataException>(() => new TsfReader(Path.Combine(_dir, "analysis.tsf")));
        Assert.Throws<InvalidDataException>(() => new BafReader(baf));
    }

    /// <summary>Averages spectra that share their m/z points, intensity by intensity.</summary>
    class PointwiseAverager : IAverager
    {
        /// <summary>
        /// Uses the first spectrum's m/z values and length for all, so the spectra must share their
        /// points; an empty list fails at spectra[0]. The third array is all zeros.
        /// </summary>
        static CentroidSpectrum Mean(IList<IMzIntensityData> spectra) =>
            new(spectra[0].GetMz(), Enumerable.Range(0, spectra[0].Length).Select(i => spectra.Average(s => s.GetIntensity()[i])).ToArray(), new double[spectra[0].Length], null);

        /// <summary>
        /// Averages as centroids, then repackages the mean m/z and intensity as a profile.
        /// </summary>
        public IProfileSpectrum Average(IEnumerable<IProfileSpectrum> scanData, CancellationToken cancellationToken = default)
        {
            var mean = Mean(scanData.Cast<IMzIntensityData>().ToList());
            return new ProfileSpectrum(mean.GetMz(), mean.GetIntensity(), null);
        }
        /// <summary>
        /// Both async overloads collect the whole sequence first, then use the synchronous
        /// versions.
        /// </summary>
        public async Task<IProfileSpectrum> Average(IAsyncEnumerable<IProfileSpectrum> scanData, CancellationToken cancellationToken = default) =>
            Average(await scanData.ToListAsync(cancellationToken), cancellationToken);
        public ICentroidSpectrum Average(IEnumerable<ICentroidSpectrum> scanData, CancellationToken cancellationToken = default) =>
            Mean(scanData.Cast<IMzIntensityData>().ToList());
        public async Task<ICentroidSpectrum> Average(IAsyncEnumerable<ICentroidSpectrum> scanData, CancellationToken cancellationToken = default) =>
            Average(await scanData.ToListAsync(cancellationToken), cancellationToken);
    }

    [Fact]
    public async Task BrukerReaders_AverageThroughTheGivenAverager_AndListTheirScanFilters()
    {
        // The averager passed here is the one the reader's averaging calls are checked to use.
        using var reader = new BafReader(WriteBaf(), new PointwiseAverager());

        // one filter per MS level; the MS1 filter averages spectrum 1's profile alone
        var filters = await reader.GetScanFilters();
        Assert.Equal(2, filters.Count);
        // GetScanInfo(1).Result blocks until spectrum 1's info is read; the filter it passes is
        // the MS1 one.
        var ms1 = filters.Single(f => f.PassesFilter(reader.GetScanInfo(1).Result));
        // Spectrum 1 is the only MS1 spectrum, so the average is its own profile intensities from
        // array 4.
        Assert.Equal(new[] { 1.0, 10.0, 1.0 }, (await reader.AverageProfile(ms1)).GetIntensity());

        // Averaging spectrum 1 with itself leaves each value unchanged, e.g. (10 + 10) / 2 = 10.
        var averaged = await reader.AverageCentroid(new[] { 1, 1 });
        Assert.Equal(new[] { 500.25, 600.5 }, averaged.GetMz());
        Assert.Equal(new[] { 10.0, 30.0 }, averaged.GetIntensity());
    }
}
