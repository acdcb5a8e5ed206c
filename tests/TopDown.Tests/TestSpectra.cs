/*
 * In-memory spectra, scan metadata, precursors, a three-scan reader and an averager for tests that
 * need instrument data without a file. TestSpectrum serves as both a profile and a centroid
 * spectrum over the same two arrays, and its FullData view exposes those arrays plus zero-filled
 * baseline, noise and resolution. TestReader answers every scan query by looking up its Scans
 * dictionary by scan number. TestAverager casts its input back to TestSpectrum and averages
 * intensities index by index.
 */
using TopDown.MassSpectrometry;
using TopDown.SpectralProcessing;

namespace TopDown.Tests;

// Small spectra and a three-scan reader made by the tests themselves.
class TestSpectrum : IProfileSpectrum, ICentroidSpectrum
{
    /// <summary>
    /// The constructor stores the caller's arrays by reference and GetMz/GetIntensity hand the same
    /// arrays back, so changing an element outside changes this spectrum.
    /// </summary>
    readonly double[] _mz;
    readonly double[] _intensity;

    public TestSpectrum(double[] mz, double[] intensity)
    {
        _mz = mz;
        _intensity = intensity;
    }

    public int Length => _mz.Length;
    /// <summary>
    /// Indexes the array directly, so a spectrum built from empty arrays throws
    /// IndexOutOfRangeException here and in LastMz, ScanRangeLow and ScanRangeHigh.
    /// </summary>
    public double FirstMz => _mz[0];
    public double LastMz => _mz[^1];
    public double[] GetMz() => _mz;
    public double[] GetIntensity() => _intensity;
    /// <summary>
    /// The scan range is simply the first and last point, e.g. 500 to 700 for the MS1 scans of
    /// TestReader.
    /// </summary>
    public double ScanRangeLow => FirstMz;
    public double ScanRangeHigh => LastMz;
    public ISampledNoise SampledNoise => null;
    /// <summary>
    /// A new zero-filled array of matching length on each call.
    /// </summary>
    public double[] GetResolution() => new double[_mz.Length];

    /// <summary>
    /// Each call wraps this spectrum in a new view that reads the same m/z and intensity arrays.
    /// </summary>
    public ICentroidSpectrumFullData GetFullCentroidData() => new FullData(this);

    class FullData : ICentroidSpectrumFullData
    {
        readonly TestSpectrum _s;
        public FullData(TestSpectrum s) => _s = s;
        public double[] Mz => _s._mz;
        public double[] Intensity => _s._intensity;
        /// <summary>
        /// Baseline, Noise and Resolution each allocate a fresh all-zero array of the spectrum's
        /// length on every access.
        /// </summary>
        public double[] Baseline => new double[_s.Length];
        public double[] Noise => new double[_s.Length];
        public double[] Resolution => new double[_s.Length];
        public int Length => _s.Length;
        public double FirstMz => _s.FirstMz;
        public double LastMz => _s.LastMz;
        public double[] GetMz() => Mz;
        public double[] GetIntensity() => Intensity;
    }
}

/// <summary>
/// Defaults describe a Fourier-transform MS1 full scan in profile mode over m/z 400 to 2000 at
/// resolution 120000, and tests override single values with init. MzRanges has no default and stays
/// null unless set.
/// </summary>
class TestScanInfo : IScanInfo
{
    public DetectionType DetectionType { get; init; } = DetectionType.FourierTransform;
    public PeakDataType PeakDataType { get; init; } = PeakDataType.Profile;
    public double? EndMz { get; init; } = 2000;
    public int Level { get; init; } = 1;
    public ICollection<IScanPrecursor> Precursors { get; init; } = new List<IScanPrecursor>();
    public double Resolution { get; init; } = 120000;
    public double? RetentionTime { get; init; }
    public int ScanNumber { get; init; }
    public ScanMode ScanMode { get; init; } = ScanMode.Full;
    public double? StartMz { get; init; } = 400;
    public ICollection<Range> MzRanges { get; set; }
    public double CompensationVoltage { get; init; }
    public double? SourceFragmentationEnergy { get; init; }
    public bool IsNegativeMode { get; init; }
}

class TestPrecursor : IScanPrecursor
{
    public double? CollisionEnergy { get; init; }
    public string FragmentationMethodId { get; init; }
    public double TargetMz { get; init; }
    public double? ReactionTime { get; init; }
    public int Charge { get; init; }
    public double IsolationWindowLowerOffset { get; init; }
    public double IsolationWindowUpperOffset { get; init; }
    public double MonoisotopicMz { get; init; }
}

/// <summary>
/// Scans 1 (MS1, 1.0 min), 2 (MS2, 1.5 min) and 3 (MS1, 2.0 min).
/// </summary>
class TestReader : IInstrumentDataFileReader
{
    /// <summary>
    /// Keyed by scan number. Scans 1 and 3 share the m/z grid 500, 600, 700, which TestAverager
    /// relies on because it averages by index. Scan 2 carries one HCD precursor at m/z 600 with
    /// collision energy 30.
    /// </summary>
    public readonly Dictionary<int, (IScanInfo Info, TestSpectrum Spectrum)> Scans = new()
    {
        [1] = (new TestScanInfo { ScanNumber = 1, RetentionTime = 1.0 }, new TestSpectrum([500, 600, 700], [10, 30, 20])),
        [2] = (new TestScanInfo { ScanNumber = 2, RetentionTime = 1.5, Level = 2,
                Precursors = new List<IScanPrecursor> { new TestPrecursor { FragmentationMethodId = "HCD", TargetMz = 600, CollisionEnergy = 30 } } },
            new TestSpectrum([200, 300, 400], [5, 5, 5])),
        [3] = (new TestScanInfo { ScanNumber = 3, RetentionTime = 2.0 }, new TestSpectrum([500, 600, 700], [40, 10, 10])),
    };

    /// <summary>
    /// These bounds are fixed and must match the dictionary keys above.
    /// </summary>
    public int FirstScanNumber => 1;
    public int LastScanNumber => 3;
    public string FilePath => "test";
    /// <summary>
    /// The same width is returned for every scan number, including ones that do not exist.
    /// </summary>
    public Task<double> GetIsolationWindowWidth(int scanNumber) => Task.FromResult(1.0);
    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException for any scan number other than 1, 2 or 3.
    /// The same lookup backs GetProfileScanData and GetCentroidScanData.
    /// </summary>
    public Task<IScanInfo> GetScanInfo(int scanNumber, CancellationToken cancellationToken = default) => Task.FromResult(Scans[scanNumber].Info);
    public Task<IProfileSpectrum> GetProfileScanData(int scanNumber, CancellationToken cancellationToken = default) => Task.FromResult<IProfileSpectrum>(Scans[scanNumber].Spectrum);
    public Task<ProfileScanInfo> GetProfileScanInfo(int scanNumber, CancellationToken cancellationToken = default) => this.GetProfileScanInfo(scanNumber, cancellationToken);
    public Task<ICentroidSpectrum> GetCentroidScanData(int scanNumber, CancellationToken cancellationToken = default) => Task.FromResult<ICentroidSpectrum>(Scans[scanNumber].Spectrum);
    /// <summary>
    /// Builds centroid scan info through InstrumentDataFileReaderUtility, with this reader as the
    /// data source.
    /// </summary>
    public Task<CentroidScanInfo> GetCentroidScanInfo(int scanNumber, CancellationToken cancellationToken = default) => InstrumentDataFileReaderUtility.GetCentroidScanInfo(this, scanNumber, cancellationToken);
    public void Dispose() { }
}

/// <summary>
/// Averages by summing intensities point by point and dividing by the count (spectra share m/z).
/// </summary>
class TestAverager : IAverager
{
    public List<int> Seen = new();

    /// <summary>
    /// Takes the m/z array and length from the first spectrum and averages each index across all
    /// spectra. For scans 1 and 3, [10, 30, 20] and [40, 10, 10] give [25, 20, 15]. An empty list
    /// throws at spectra[0], and a shorter spectrum throws when its missing index is read.
    /// </summary>
    static TestSpectrum Mean(IList<TestSpectrum> spectra) =>
        new(spectra[0].GetMz(), Enumerable.Range(0, spectra[0].Length).Select(i => spectra.Average(s => s.GetIntensity()[i])).ToArray());

    /// <summary>
    /// Cast throws InvalidCastException for any spectrum that is not a TestSpectrum.
    /// </summary>
    public IProfileSpectrum Average(IEnumerable<IProfileSpectrum> scanData, CancellationToken cancellationToken = default) => Mean(scanData.Cast<TestSpectrum>().ToList());
    /// <summary>
    /// The asynchronous overloads first collect the whole stream into a list, honouring the token,
    /// and then average it the same way.
    /// </summary>
    public async Task<IProfileSpectrum> Average(IAsyncEnumerable<IProfileSpectrum> scanData, CancellationToken cancellationToken = default) => Mean((await scanData.ToListAsync(cancellationToken)).Cast<TestSpectrum>().ToList());
    public ICentroidSpectrum Average(IEnumerable<ICentroidSpectrum> scanData, CancellationToken cancellationToken = default) => Mean(scanData.Cast<TestSpectrum>().ToList());
    public async Task<ICentroidSpectrum> Average(IAsyncEnumerable<ICentroidSpectrum> scanData, CancellationToken cancellationToken = default) => Mean((await scanData.ToListAsync(cancellationToken)).Cast<TestSpectrum>().ToList());
}
