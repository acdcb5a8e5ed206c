/*
 * Supplies deconvolution tests with an in-memory instrument data source and a simple
 * mass-inference step. TestReader keeps each added scan's info and profile arrays in a
 * SortedDictionary keyed by scan number, so the first and last scan numbers are the smallest and
 * largest keys. Centroid data is never stored; it is recomputed from the profile on each request.
 * CreateDataFile turns the same scans into scan headers. SinglyChargedAim treats every centroid in
 * range as a charge-1 ion and subtracts one proton mass from its m/z.
 */
using TopDown.Deconvolution;
using TopDown.InstrumentData;

namespace TopDown.Deconvolution.Tests;

/// <summary>
/// An instrument file held in memory: profile scans with their scan information; centroid data is
/// worked out from the profile.
/// </summary>
internal class TestReader : IInstrumentDataFileReader
{
    /// <summary>
    /// Keyed by scan number, so Add with an existing number replaces that scan; the tuple holds the
    /// array references that were passed in.
    /// </summary>
    private readonly SortedDictionary<int, (IScanInfo Info, double[] Mz, double[] Intensity)> _scans = new();

    /// <summary>
    /// precursorMz and fragmentation are used only when level is above 1, and the m/z window is
    /// fixed at 200 to 2000 whatever the data holds.
    /// </summary>
    public void Add(int scan, int level, double retentionTime, double[] mz, double[] intensity, double precursorMz = 0, string fragmentation = "HCD")
    {
        var info = new ScanInfo(scan, retentionTime) { Level = level, DetectionType = InstrumentData.DetectionType.FourierTransform, StartMz = 200, EndMz = 2000 };
        if (level > 1)
            info.Precursors = new List<IScanPrecursor> { new ScanPrecursor { Mz = precursorMz, FragmentationMethodId = fragmentation, ScanNumber = scan } };
        _scans[scan] = (info, mz, intensity);
    }

    /// <summary>
    /// First and Last throw on an empty dictionary, so at least one scan must be added before these
    /// are read.
    /// </summary>
    public int FirstScanNumber => _scans.Keys.First();
    public int LastScanNumber => _scans.Keys.Last();
    public string FilePath => "memory.raw";
    public DateTime DateAcquired => new DateTime(2020, 1, 1);
    public double GetIsolationWindowWidth() => 3;
    public bool ContainsScan(int scanNumber) => _scans.ContainsKey(scanNumber);
    /// <summary>
    /// An unknown scan number gives null here, while the profile and centroid getters below throw
    /// KeyNotFoundException from the dictionary indexer.
    /// </summary>
    public IScanInfo GetScanInfo(int scanNumber) => _scans.TryGetValue(scanNumber, out var s) ? s.Info : null;
    public IProfileSpectrum GetProfileScanData(int scanNumber) => new ProfileSpectrum(_scans[scanNumber].Mz, _scans[scanNumber].Intensity);
    /// <summary>
    /// A new Centroider runs on every call, so repeated requests redo the work and return fresh
    /// objects.
    /// </summary>
    public ICentroidSpectrum GetCentroidScanData(int scanNumber) => new Centroider().CalculateCentroidData(GetProfileScanData(scanNumber));
    public InstrumentDataType DetectInstrumentDataMethod() => InstrumentDataType.DataDependant;
    public void Close() { }
    public void Dispose() { }

    /// <summary>
    /// A data file with a scan header for every scan of the reader.
    /// </summary>
    public DataFile CreateDataFile()
    {
        var dataFile = new DataFile { Name = "memory" };
        // A SortedDictionary yields its values in key order, so headers are added by ascending
        // scan number.
        foreach (var scan in _scans.Values)
            dataFile.CreateAndAddScanHeader(scan.Info.ScanIndex, scan.Info.RetentionTime);
        return dataFile;
    }

    /// <summary>
    /// Index and retention time are fixed at construction and the rest are settable; Add never sets
    /// Resolution or ScanMode, so those keep their defaults.
    /// </summary>
    private class ScanInfo : IScanInfo
    {
        public ScanInfo(int scanIndex, double retentionTime)
        {
            ScanIndex = scanIndex;
            RetentionTime = retentionTime;
        }

        public InstrumentData.DetectionType DetectionType { get; set; }
        public double EndMz { get; set; }
        public int Level { get; set; }
        public ICollection<IScanPrecursor> Precursors { get; set; }
        public double Resolution { get; set; }
        public double RetentionTime { get; }
        public int ScanIndex { get; }
        public InstrumentData.ScanMode ScanMode { get; set; }
        public double StartMz { get; set; }
    }

    private class ScanPrecursor : IScanPrecursor
    {
        public int ChargeState { get; set; }
        public double CollisionEnergy { get; set; }
        public string FragmentationMethodId { get; set; }
        public double IsolationWindowLowerOffset { get; set; }
        public double IsolationWindowUpperOffset { get; set; }
        public double Mz { get; set; }
        public double ReactionTime { get; set; }
        public int ScanNumber { get; set; }
    }
}

/// <summary>
/// Reads every centroid as a singly charged ion: neutral mass = m/z - proton.
/// </summary>
internal class SinglyChargedAim : IAnalysisToInferMass
{
    public MassType MassType => MassType.Monoisotopic;
    public PeakDataType PeakDataType => PeakDataType.Centroid;

    public ICollection<InferredMass> InferMass(IMzSpectrum spectrum) => InferMass(spectrum, double.MinValue, double.MaxValue);

    public ICollection<InferredMass> InferMass(IMzSpectrum spectrum, double startMz, double endMz)
    {
        var masses = new List<InferredMass>();
        var mz = spectrum.GetMz();
        var intensity = spectrum.GetIntensity();
        for (var i = 0; i < spectrum.Length; i++)
        {
            // Both bounds are inclusive, and the one-argument overload passes the full double
            // range, so every centroid is kept.
            if (mz[i] < startMz || mz[i] > endMz) continue;
            // The constant is the proton mass, so a centroid at 1001.007276466 becomes mass
            // 1000.0; SumIntensity equals the single peak's intensity because each mass gets
            // exactly one charge state.
            var mass = new InferredMass { Mass = mz[i] - 1.007276466, Intensity = intensity[i], SumIntensity = intensity[i] };
            mass.ChargeStates.Add(new ChargeState { Charge = 1, Mz = mz[i], Intensity = intensity[i] });
            masses.Add(mass);
        }
        return masses;
    }
}
