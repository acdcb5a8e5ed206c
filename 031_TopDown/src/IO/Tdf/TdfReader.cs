/*
 * Reads mass-spectrometry frames from a .tdf analysis in two ways: SQLite queries against the file
 * give frame metadata, precursor rows and the profile flag, and the native timsdata library,
 * opened on the file's directory, gives peak data. The constructor loads the whole Frames table
 * into memory once and converts retention times to minutes. Scan info, chromatograms and frame
 * lookups all work from that list, treating a frame Id as a scan number. Centroid and profile
 * extraction run a native call on a worker thread that hands its arrays back through a callback
 * into a shared result field, so one semaphore serializes both methods. Averaging, scan filters,
 * selected-ion chromatograms and scan streams are handed to InstrumentDataFileReaderUtility, which
 * receives this reader back.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using SQLite;
using TopDown.MassSpectrometry;
using TopDown.SpectralProcessing;

namespace TopDown.IO.Tdf;

public partial class TdfReader : IInstrumentDataFileReaderExtended
{
    #region Fields

    /// <summary>
    /// Native handle from tims_open_v2; the constructor throws if it is zero, every native call
    /// passes it, and Dispose closes it.
    /// </summary>
    private ulong _handle;
    /// <summary>
    /// Filled once by the constructor in the order the Frames query returns rows; all later lookups
    /// scan it linearly by Id.
    /// </summary>
    private ICollection<TdfFrame> _tdfFrames;
    /// <summary>
    /// Lowest and highest frame Id, set by the constructor; GetScanInfos walks every integer
    /// between them.
    /// </summary>
    private int _firstScanNumber;
    private int _lastScanNumber;
    /// <summary>
    /// True only when GlobalMetadata holds HasProfileSpectra with value 1; both profile methods
    /// check it before anything else.
    /// </summary>
    private bool _hasProfileSpectra;

    /// <summary>
    /// Averages the reader's spectra for AverageProfile and AverageCentroid; given by the caller, as
    /// the library itself brings none.
    /// </summary>
    private IAverager _averager;

    #endregion

    #region .ctor

    /// <summary>
    /// The constructor passes 1 for use_recalibrated_state and 0 for
    /// pressure_compensation_strategy.
    /// </summary>
    [DllImport("timsdata", EntryPoint = "tims_open_v2",
        CallingConvention = CallingConvention.Cdecl)]
    static extern ulong tims_open_v2(string filename, Int32 use_recalibrated_state,
        Int32 pressure_compensation_strategy);

    /// <summary>
    /// The native library is opened on the directory that holds filePath, while SQLite opens
    /// filePath itself, so both must point at the same analysis.
    /// </summary>
    public TdfReader(string filePath, IAverager averager = null)
    {
        FilePath = filePath;
        _averager = averager;
        var directory = Path.GetDirectoryName(filePath) ??
                        throw new DirectoryNotFoundException("Directory not found.");
        _handle = tims_open_v2(directory, 1, 0);
        if (_handle == 0) //Opens tdf file 
        {
            throw new InvalidDataException($"Can't access  {filePath}.");
        }

        _tdfFrames = new List<TdfFrame>();
        // Starts as MSMS, then each frame row overwrites it, so the last row's ScanMode wins; for
        // example, a final ScanMode of 8 makes GetScanPrecursors read PasefFrameMsMsInfo.
        TdfScanMode = (int)TimsScanMode.MSMS;
        using var conn = new SQLiteConnection(filePath, storeDateTimeAsTicks: true);
        foreach (var x in conn.Query<TdfFrame>(
                     "SELECT Id as Id, Time as RetentionTime, NumScans as ScanCount, NumPeaks as PeakCount, MsMsType as MsMsType, ScanMode as ScanMode, MaxIntensity as MaxIntensity, SummedIntensities as SummedIntensities FROM Frames;"))
        {
            // Frames store time in seconds; 120 s becomes 2.0 minutes, and every retention time
            // the reader reports is in minutes.
            var retentionTimeInMinutes = x.RetentionTime / 60.0;
            x.RetentionTime = retentionTimeInMinutes;
            _tdfFrames.Add(x);
            TdfScanMode = x.ScanMode;
        }

        // If the key is missing, the loop body never runs and _hasProfileSpectra stays false.
        foreach (var row in conn.Query<GlobalMetadata>("SELECT Key as Id, Value as Value FROM GlobalMetadata WHERE Key = ?;", "HasProfileSpectra"))
        {
            _hasProfileSpectra = row.Value == 1;
        }

        // Min and Max throw InvalidOperationException when the Frames table has no rows, so an
        // empty analysis fails here.
        _firstScanNumber = _tdfFrames.Min(x => x.Id);
        _lastScanNumber = _tdfFrames.Max(x => x.Id);
    }

    public int FirstScanNumber => _firstScanNumber;

    public int LastScanNumber => _lastScanNumber;

    #endregion

    #region Properties

    public string FilePath { get; set; }
    public int TdfScanMode { get; set; }

    #endregion

    #region Methods

    public void Dispose()
    {
        tims_close(_handle);
    }

    [DllImport("timsdata", EntryPoint = "tims_close", CallingConvention = CallingConvention.Cdecl)]
    static extern void tims_close(UInt64 handle);

    #endregion

    #region MassSpecData

    /// <summary>
    /// Scan info is fetched before the peak data; an exception from either call reaches the caller.
    /// </summary>
    public async Task<CentroidScanInfo> GetCentroidScanInfo(int scanNumber, CancellationToken cancellationToken = default)
    {
        var scanInfo = await GetScanInfo(scanNumber, cancellationToken);
        var spec = await GetCentroidScanData(scanNumber, cancellationToken);
        return new CentroidScanInfo(spec, scanInfo);
    }

    [DllImport("timsdata", EntryPoint = "tims_extract_centroided_spectrum_for_frame_v2",
        CallingConvention = CallingConvention.Cdecl)]
    static extern Int32 tims_extract_centroided_spectrum_for_frame_v2
    (UInt64 handle, Int64 id, Int32 scan_begin, Int32 scan_end, CentroidCallbackDelegate func,
        IntPtr user_array);

    /// <summary>
    /// Native code calls this with the frame id, the peak count len, and pointers to len m/z
    /// doubles and len float intensities.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void CentroidCallbackDelegate
    (long id, Int32 len, IntPtr intensity_mz, IntPtr intensity_array);

    /// <summary>
    /// Keeps a reference to the callback handed to native code so the delegate stays reachable
    /// while the extraction call runs.
    /// </summary>
    static private CentroidCallbackDelegate _centroidDelegateInstance;
    /// <summary>
    /// Written by CentroidCallback on the worker thread and read after Task.Run completes; the
    /// semaphore keeps other extractions from overwriting it in between.
    /// </summary>
    private (double[], float[]) _currentResult;

    /// <summary>
    /// One permit, shared by the centroid and profile extraction methods.
    /// </summary>
    SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1);
    public async Task<ICentroidSpectrum> GetCentroidScanData(int scanNumber, CancellationToken cancellationToken = default)
    {
        // Wait blocks the calling thread rather than awaiting; the matching Release sits in the
        // finally block.
        _semaphoreSlim.Wait();
        try
        {
            var frame = GetFrame(scanNumber);
            if (frame == null)
            {
                throw new NoCentroidSpectrumException(scanNumber);
            }

            // Frames with no peaks are rejected before the native call is made.
            if (frame.PeakCount == 0)
            {
                throw new NoCentroidSpectrumException(scanNumber);
            }

            var length = 1;

            // The native call asks for scans 0 through the frame's ScanCount, so the whole frame
            // is extracted into one spectrum.
            await Task.Run(() =>
            {
                //Starts to read mass peaks from at FrameId
                _centroidDelegateInstance = CentroidCallback;


                var buffers = Marshal.AllocHGlobal(length * 4);
                tims_extract_centroided_spectrum_for_frame_v2(_handle,
                    frame.Id, 0, frame.ScanCount, _centroidDelegateInstance,
                    buffers);

            });

            // Either array being empty counts as no spectrum for this scan number.
            if (_currentResult.Item1.Length == 0 || _currentResult.Item2.Length == 0)
            {
                throw new NoCentroidSpectrumException(scanNumber);
            }

            // Builds a two-point noise curve at the first and last m/z, with the value 100 at both
            // points and a zeroed third array; for peaks at 400.1 to 1800.5 the points sit at
            // 400.1 and 1800.5.
            SampledNoise noise =
                new SampledNoise(new double[] { _currentResult.Item1[0], _currentResult.Item1[^1] },
                    new double[] { 100, 100 },
                    new double[2]);
            // Float intensities are widened to double, and the third array is zero-filled with one
            // entry per peak.
            return new CentroidSpectrum(_currentResult.Item1, Array.ConvertAll(_currentResult.Item2, x => (double)x),
                new double[_currentResult.Item1.Length], noise);
        }
        finally
        {
            // Runs on every path, including the throws above, so the next extraction is not
            // blocked.
            _semaphoreSlim.Release();
        }

        void CentroidCallback(long id, Int32 len, IntPtr intensity_mz, IntPtr intensity_array)
        {
            double[] masses = new double[len];
            float[] intensities = new float[len];

            // Copies len values from each native pointer into managed arrays before storing them.
            Marshal.Copy(intensity_mz, masses, 0, len);
            Marshal.Copy(intensity_array, intensities, 0, len);
            _currentResult = (masses, intensities);
        }
    }

    #endregion

    #region ProfSpec

    /// <summary>
    /// Checks the profile flag, then loads scan info, then the profile data.
    /// </summary>
    public async Task<ProfileScanInfo> GetProfileScanInfo(int scanNumber, CancellationToken cancellationToken = default)
    {
        // _hasProfileSpectra comes from GlobalMetadata's HasProfileSpectra; without that key profile
        // requests throw.
        if (!_hasProfileSpectra)
        {
            throw new NoProfileSpectrumException(scanNumber);
        }

        var scanInfo = await GetScanInfo(scanNumber, cancellationToken);
        var spec = await GetProfileScanData(scanNumber, cancellationToken);
        return new ProfileScanInfo(spec, scanInfo);
    }

    /// <summary>
    /// The profile callback receives only intensities; m/z values are computed from their indexes.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void ProfileCallbackDelegate
    (long id, Int32 len, IntPtr intensity_array);

    static private ProfileCallbackDelegate _profileDelegateInstance;

    /// <summary>
    /// Holds m/z values and integer intensities from ProfileCallback, under the same semaphore
    /// rules as _currentResult.
    /// </summary>
    private (double[], int[]) _currentProfileResult;


    [DllImport("timsdata", EntryPoint = "tims_extract_profile_for_frame", CallingConvention = CallingConvention.Cdecl)]
    static extern Int32 tims_extract_profile_for_frame(UInt64 handle, Int64 id, Int32 scan_begin, Int32 scan_end,
        ProfileCallbackDelegate
            func,
        IntPtr user_array);

    /// <summary>
    /// Converts count index values to m/z with the calibration of frame_id, writing into mz.
    /// </summary>
    [DllImport("timsdata", EntryPoint = "tims_index_to_mz", CallingConvention = CallingConvention.Cdecl)]
    static extern UInt32 tims_index_to_mz(UInt64 handle, Int64 frame_id, double[] index, [Out] double[] mz, UInt32 count);

    /// <summary>
    /// Repeats the profile-flag check so that direct callers are gated as well, not only
    /// GetProfileScanInfo.
    /// </summary>
    public async Task<IProfileSpectrum> GetProfileScanData(int scanNumber, CancellationToken cancellationToken = default)
    {
        if (!_hasProfileSpectra)
        {
            throw new NoProfileSpectrumException(scanNumber);
        }

        _semaphoreSlim.Wait();
        try
        {
            var frame = GetFrame(scanNumber);
            if (frame == null)
            {
                throw new NoProfileSpectrumException(scanNumber);
            }

            if (frame.PeakCount == 0)
            {
                throw new NoProfileSpectrumException(scanNumber);
            }

            var length = 1;

            await Task.Run(() =>
            {
                //Starts to read mass peaks from at FrameId
                _profileDelegateInstance = ProfileCallback;


                var buffers = Marshal.AllocHGlobal(length * 4);
                tims_extract_profile_for_frame(_handle,
                    frame.Id, 0, frame.ScanCount, _profileDelegateInstance,
                    buffers);
            });

            // Either array being empty counts as no profile spectrum for this scan number.
            if (_currentProfileResult.Item1.Length == 0 || _currentProfileResult.Item2.Length == 0)
            {
                throw new NoProfileSpectrumException(scanNumber);
            }

            // The integer intensities are widened to double, and the third argument is null.
            return new ProfileSpectrum(_currentProfileResult.Item1,
                Array.ConvertAll(_currentProfileResult.Item2, x => (double)x),
                null);
        }
        finally
        {
            _semaphoreSlim.Release();
        }

        // One intensity per m/z index 0..len-1; the frame's calibration turns the indexes into m/z.
        void ProfileCallback(long id, Int32 len, IntPtr intensity_array)
        {
            double[] masses = new double[len];
            int[] intensities = new int[len];

            Marshal.Copy(intensity_array, intensities, 0, len);
            var indexes = new double[len];
            // For len = 3 the indexes are 0.0, 1.0 and 2.0, and the call below fills masses[0..2]
            // using the frame id the callback received.
            for (var i = 0; i < len; i++) indexes[i] = i;
            tims_index_to_mz(_handle, id, indexes, masses, (UInt32)len);
            _currentProfileResult = (masses, intensities);
        }
    }

    #endregion

    /// <summary>
    /// Linear search by Id; returns the first matching frame, or null when none matches, which the
    /// extraction methods turn into their own exceptions.
    /// </summary>
    TdfFrame GetFrame(int scanNumber)
    {
        var frames = _tdfFrames.Where(x => x.Id == scanNumber);
        if (frames.Any())
        {
            return frames.First();
        }

        return null;
    }

    /// <summary>
    /// Unlike GetFrame, First throws InvalidOperationException here when no frame has this Id.
    /// </summary>
    public async Task<IScanInfo> GetScanInfo(int scanNumber, CancellationToken cancellationToken = default)
    {
        var frame = _tdfFrames.Where(x => x.Id == scanNumber).First();
        // MsMsType 0 maps to level 1 and any other value maps to level 2; for example, MsMsType 8
        // gives level 2.
        int level = frame.MsMsType == 0 ? 1 : 2;
        var info = new ScanInfo(number: scanNumber, retentionTime: frame.RetentionTime)
        {
            DetectionType = DetectionType.FourierTransform,
            PeakDataType = PeakDataType.Centroid,
            Level = level,
            Resolution = 0,
            ScanMode = ScanMode.Full,
            CompensationVoltage = 1,
            SourceFragmentationEnergy = 1
        };
        // Only level-2 frames get precursors; level-1 frames leave Precursors unset, which
        // GetIsolationWindowWidth relies on.
        if (info.Level != 1)
        {
            info.Precursors = await Task.Run(() => GetScanPrecursors(frame.Id), cancellationToken);
        }

        return info;
    }

    /// <summary>
    /// Picks the precursor table from TdfScanMode, reads that frame's row over a new SQLite
    /// connection on each call, and maps it to a single CID precursor.
    /// </summary>
    ICollection<IScanPrecursor> GetScanPrecursors(int frameId)
    {
        var precursor = new ScanPrecursor("CID");

        FrameMsMsInfo info;

        string tableName = "FrameMsMsInfo";
        // A mode outside these three cases keeps the FrameMsMsInfo default.
        switch (TdfScanMode)
        {
            case (int)TimsScanMode.MSMS:
                tableName = "FrameMsMsInfo";
                break;
            case (int)TimsScanMode.PASEF:
                tableName = "PasefFrameMsMsInfo";
                break;
            case (int)TimsScanMode.DIA_PASEF:
                tableName = "DiaFrameMsMsInfo";
                break;
        }

        using (var conn = new SQLiteConnection(FilePath, storeDateTimeAsTicks: true))
        {
            // tableName is always one of three literals; the frame id goes in as a bound
            // parameter.
            var queryString = $"Select * From {tableName} where Frame = ? ;";
            // Select * is mapped onto FrameMsMsInfo by column name; First throws if the table has
            // no row for this frame.
            info = conn.Query<FrameMsMsInfo>(queryString, frameId).First();
        }

        precursor.TargetMz = info.TriggerMass;
        // TriggerMass fills both the target and monoisotopic m/z.
        precursor.MonoisotopicMz = info.TriggerMass;
        precursor.Charge = info.PrecursorCharge;
        // The width is split evenly around the target; an IsolationWidth of 2.0 gives offsets of
        // 1.0 each, and GetIsolationWindowWidth sums them back to 2.0.
        precursor.IsolationWindowLowerOffset = info.IsolationWidth / 2;
        precursor.IsolationWindowUpperOffset = info.IsolationWidth / 2;
        return new List<IScanPrecursor>()
        {
            precursor
        };
    }

    #region Chromatogram

    /// <summary>
    /// Both chromatograms cover the full range from the first to the last frame Id and differ only
    /// in trace type.
    /// </summary>
    public async Task<ITimeScanIntensityData> GetTotalIonChromatogram(IScanFilterRules scanFilter = null,
        CancellationToken cancellationToken = default) =>
        await GetChromatogram(ChromatogramTraceType.TIC, scanFilter: scanFilter);

    public async Task<ITimeScanIntensityData> GetBasePeakChromatogram(IScanFilterRules scanFilter = null,
        CancellationToken cancellationToken = default) =>
        await GetChromatogram(ChromatogramTraceType.BasePeak, scanFilter: scanFilter);


    private async Task<ITimeScanIntensityData> GetChromatogram(ChromatogramTraceType traceType,
        Tolerance? massTolerance = null, IScanFilterRules? scanFilter = null) =>
        await GetChromatograms(traceType, _firstScanNumber, _lastScanNumber,
            massTolerance, scanFilter);

    /// <summary>
    /// lastScanNumber sets the lists' starting capacity; every loaded frame is visited in list
    /// order, so the output follows the Frames query order.
    /// </summary>
    private async Task<ITimeScanIntensityData> GetChromatograms(
        ChromatogramTraceType traceType, int firstScanNumber, int lastScanNumber, Tolerance? massTolerance = null,
        IScanFilterRules scanFilter = null)
    {
        List<double> times = new List<double>(lastScanNumber);
        List<int> scans = new List<int>(lastScanNumber);
        List<double> intensities = new List<double>(lastScanNumber);

        foreach (var frame in _tdfFrames)
        {
            // Filtering needs full scan info per frame, which for level-2 frames also runs a
            // SQLite precursor query.
            if (scanFilter is not null)
            {
                var info = await GetScanInfo(frame.Id);
                if (scanFilter.PassesFilter(info))
                {
                    AddFrameInfo(traceType, times, scans, intensities, frame);
                }
            }
            else
            {
                AddFrameInfo(traceType, times, scans, intensities, frame);
            }
        }

        return new TimeScanIntensityData(times.ToArray(), scans.ToArray(), intensities.ToArray(), traceType);
    }

    /// <summary>
    /// Appends one time, one scan and one intensity per frame; TIC takes SummedIntensities,
    /// BasePeak takes MaxIntensity, and any other trace type throws.
    /// </summary>
    private static void AddFrameInfo(ChromatogramTraceType traceType, List<double> times, List<int> scans,
        List<double> intensities, TdfFrame frame)
    {
        times.Add(frame.RetentionTime);
        scans.Add(frame.Id);
        double intensity;
        switch (traceType)
        {
            case ChromatogramTraceType.TIC:
                intensity = frame.SummedIntensities;
                break;
            case ChromatogramTraceType.BasePeak:
                intensity = frame.MaxIntensity;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(traceType));
        }

        intensities.Add(intensity);
    }

    /// <summary>
    /// Walks every integer Id from first to last; because GetScanInfo uses First, an Id missing
    /// inside that range throws instead of being skipped.
    /// </summary>
    public async IAsyncEnumerable<IScanInfo> GetScanInfos(IScanFilterRules? scanFilter = null,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        for (int i = FirstScanNumber; i <= LastScanNumber; i++)
        {
            // Cancellation is checked once per Id before its scan info is loaded.
            cancellationToken.ThrowIfCancellationRequested();

            var scanInfo = await GetScanInfo(i);
            if (scanFilter is not null && !scanFilter.PassesFilter(scanInfo))
            {
                continue;
            }

            yield return scanInfo;
        }
    }

    public IAsyncEnumerable<CentroidScanInfo> GetCentroidScans(IScanFilterRules? scanFilter = null,
        CancellationToken cancellationToken = new()) =>
        InstrumentDataFileReaderUtility.GetCentroidScans(this, scanFilter, cancellationToken);

    public IAsyncEnumerable<ProfileScanInfo> GetProfileScans(IScanFilterRules? scanFilter = null,
        CancellationToken cancellationToken = new()) =>
        InstrumentDataFileReaderUtility.GetProfileScans(this, scanFilter, cancellationToken);

    public Task<ITimeScanIntensityData> GetSelectedIonChromatogram(Range<double> mzRange,
        IScanFilterRules scanFilter = null,
        CancellationToken cancellationToken = default) =>
        InstrumentDataFileReaderUtility.GetSelectedIonChromatogram(this, mzRange, scanFilter, cancellationToken);

    #endregion

    /// <summary>
    /// The width of the isolation window around the frame's precursor (both offsets summed).
    /// </summary>
    public async Task<double> GetIsolationWindowWidth(int scanNumber)
    {
        var scanInfo = await GetScanInfo(scanNumber);
        // Level-1 frames reach this throw, because GetScanInfo never sets their Precursors.
        if (scanInfo.Precursors == null || !scanInfo.Precursors.Any())
        {
            throw new TopDownException("Cannot find isolation window because there are no precursor ions.");
        }

        var precursor = scanInfo.Precursors.First();
        return precursor.IsolationWindowLowerOffset + precursor.IsolationWindowUpperOffset;
    }

    public Task<DateTime?> GetDateAcquired(CancellationToken token = default)
    {
        throw new NotImplementedException();
    }

    public Task<ICollection<IScanFilterRules>> GetScanFilters(ITolerance? precursorTolerance = null, ITolerance? otherTolerances = null, CancellationToken cancellationToken = default)
    {
        return InstrumentDataFileReaderUtility.GetScanFilters(this, precursorTolerance, otherTolerances, cancellationToken);
    }

    /// <summary>
    /// Every averaging overload passes _averager as given to the constructor, which is null when
    /// the constructor received none.
    /// </summary>
    public async Task<IProfileSpectrum> AverageProfile(IEnumerable<int> scanIndexes, CancellationToken cancellationToken = default)
    {
        return await InstrumentDataFileReaderUtility.AverageProfile(this, _averager, scanIndexes, cancellationToken);
    }

    public async Task<ICentroidSpectrum> AverageCentroid(IEnumerable<int> scanIndexes, CancellationToken cancellationToken = default)
    {
        return await InstrumentDataFileReaderUtility.AverageCentroid(this, _averager, scanIndexes, cancellationToken);
    }

    public async Task<IProfileSpectrum> AverageProfile(IScanFilterRules scanFilter, CancellationToken cancellationToken = default)
    {
        return await InstrumentDataFileReaderUtility.AverageProfile(this, _averager, scanFilter, cancellationToken);
    }

    public async Task<ICentroidSpectrum> AverageCentroid(IScanFilterRules scanFilter, CancellationToken cancellationToken = default)
    {
        return await InstrumentDataFileReaderUtility.AverageCentroid(this, _averager, scanFilter, cancellationToken);
    }

    public async Task<IProfileSpectrum> AverageProfile(double rtStart, double rtEnd, CancellationToken cancellationToken = default)
    {
        return await InstrumentDataFileReaderUtility.AverageProfile(this, _averager, rtStart, rtEnd, cancellationToken);
    }

    public async Task<ICentroidSpectrum> AverageCentroid(double rtStart, double rtEnd, CancellationToken cancellationToken = default)
    {
        return await InstrumentDataFileReaderUtility.AverageCentroid(this, _averager, rtStart, rtEnd, cancellationToken);
    }

    /// <summary>
    /// Filled through the column aliases in the constructor's Frames query; RetentionTime holds
    /// minutes once loading finishes.
    /// </summary>
    private class TdfFrame
    {
        public int Id { get; set; }
        public double RetentionTime { get; set; }
        public int PeakCount { get; set; }
        public int MsMsType { get; set; }
        public int ScanMode { get; set; }
        public double MaxIntensity { get; set; }

        public double SummedIntensities { get; set; }
        public int ScanCount { get; set; }
    }

    /// <summary>
    /// Receives rows from whichever of the three MS/MS tables GetScanPrecursors picks, matched by
    /// column name.
    /// </summary>
    private class FrameMsMsInfo
    {
        public int Frame { get; set; }
        public int PrecursorCharge { get; set; }
        public double TriggerMass { get; set; }
        public double IsolationWidth { get; set; }
        public double CollisionEnergy { get; set; }
        public int Parent { get; set; }
    }

    private class TdfPrecursor
    {
        public int Id { get; set; }
        public double LargestPeakMz { get; set; }
        public double AverageMz { get; set; }
        public double MonoisotopicMz { get; set; }
        public int Charge { get; set; }
        public double ScanNumber { get; set; }
        public double Intensity { get; set; }
        public int Parent { get; set; }
    }

    /// <summary>
    /// Key is aliased to Id in the query, and Value is read as an integer compared against 1.
    /// </summary>
    private class GlobalMetadata
    {
        public string Id { get; set; }
        public int Value { get; set; }
    }
}
