/*
 * Reads a baf instrument file through the native baf2sql_c library and the SQLite cache that the
 * library names for it. The constructor opens a native storage handle, then loads one row per
 * spectrum, joined with its acquisition key, into an in-memory list with retention times in
 * minutes. Scan info and chromatograms are built from that list alone. Centroid and profile peaks
 * are read from the native storage by the array ids each row carries, one caller at a time under a
 * semaphore. Filters, averaging and selected-ion chromatograms are handed to
 * InstrumentDataFileReaderUtility with this reader, and Dispose closes the native handle.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using SQLite;
using TopDown.MassSpectrometry;
using TopDown.SpectralProcessing;
using TopDownProteomics;

namespace TopDown.IO.Baf;

public class BafReader : IInstrumentDataFileReaderExtended
{
    #region Private Methods

    /// <summary>
    /// Native storage handle from baf2sql_array_open_storage, used by every array read and closed
    /// in Dispose; the constructor throws if it is zero.
    /// </summary>
    private ulong _handle;
    /// <summary>
    /// Filled once in the constructor; every lookup by scan number scans this list from the start.
    /// </summary>
    private ICollection<BafSpectra> _bafSpectra;
    /// <summary>
    /// Smallest and largest spectrum Id in the cache; GetScanInfos visits every integer from the
    /// first to the last.
    /// </summary>
    private int _firstScanNumber;
    private int _lastScanNumber;
    /// <summary>
    /// GetSqliteFile calls this twice: once with length 0 to learn the buffer size, then again to
    /// fill a buffer of that size.
    /// </summary>
    [DllImport("baf2sql_c", CallingConvention = CallingConvention.Cdecl)]
    private static extern uint baf2sql_get_sqlite_cache_filename(byte[] sql_filename_buf, uint len, byte[] baf_filename);

    [DllImport("baf2sql_c", CallingConvention = CallingConvention.Cdecl)]
    private static extern ulong baf2sql_array_open_storage(int ignore_calibrator_ami, byte[] filename_utf8);

    [DllImport("baf2sql_c", CallingConvention = CallingConvention.Cdecl)]
    private static extern void baf2sql_array_close_storage(ulong handle);

    [DllImport("baf2sql_c", CallingConvention = CallingConvention.Cdecl)]
    private static extern void baf2sql_array_get_num_elements(ulong handle, ulong id, ref ulong len);

    [DllImport("baf2sql_c", CallingConvention = CallingConvention.Cdecl)]
    private static extern int baf2sql_array_read_double(ulong handle, ulong id, double[] array);

    /// <summary>
    /// Count of one, so only one of GetCentroidScanData or GetProfileScanData reads native arrays
    /// at a time.
    /// </summary>
    private SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1);

    /// <summary>
    /// Averages the reader's spectra for AverageProfile and AverageCentroid; given by the caller, as
    /// the library itself brings none.
    /// </summary>
    private IAverager _averager;


    /// <summary>
    /// Throws DirectoryNotFoundException when Path.GetDirectoryName gives null and
    /// InvalidDataException when the storage can't be opened; if the query returns no rows, Min
    /// throws InvalidOperationException.
    /// </summary>
    public BafReader(string filePath, IAverager averager = null)
    {
        FilePath = filePath;
        _averager = averager;
        if (Path.GetDirectoryName(filePath) == null) 
            throw new DirectoryNotFoundException("Directory not found.");
        // The handle is opened before the SQLite cache is read, so a file the library can't open
        // fails before any query runs.
        _handle = GetHandle(filePath);
        if (_handle == 0)
            throw new InvalidDataException("Can't access " + filePath + ".");
        _bafSpectra = new List<BafSpectra>();
        using SQLiteConnection sqLiteConnection = new SQLiteConnection(GetSqliteFile(filePath));
        // Column aliases match the BafSpectra property names so the rows map onto them by name.
        const string query = @"SELECT s.Id as Id, s.Rt as RetentionTime, s.MaxIntensity as MaxIntensity, s.SumIntensity as SumIntensity, s.LineMzId as LineMzId, s.LineIntensityId as LineIntensityId, s.ProfileMzId as ProfileMzId, s.ProfileIntensityId as ProfileIntensityId, ak.MsLevel as MsLevel FROM Spectra s inner join AcquisitionKeys ak on ak.Id = s.AcquisitionKey; ";
        IEnumerable<BafSpectra> query1 = sqLiteConnection.Query<BafSpectra>(query);
        foreach (BafSpectra bafSpectra in query1)
        {
            // A value of 90 is stored as 1.5, so all times handed out are in minutes.
            bafSpectra.RetentionTime = bafSpectra.RetentionTime / 60; // convert to minutes
            _bafSpectra.Add(bafSpectra);
        }

        _firstScanNumber = _bafSpectra.Min(x => x.Id);
        _lastScanNumber = _bafSpectra.Max(x => x.Id);
    }

    private ulong GetHandle(string filePath)
    {
        var bytes = GetFileBytes(filePath);
        return baf2sql_array_open_storage(1, bytes);
    }


    /// <summary>
    /// The first call, with a one-byte buffer and length 0, returns the size needed including the
    /// terminating zero; the second fills a buffer of that size, and decoding Length - 1 bytes
    /// drops the zero.
    /// </summary>
    private static string GetSqliteFile(string filename)
    {
        var sqliteBytes = new byte[1]; // just copy, will be discarded
        var filenameBytes = GetFileBytes(filename);
        var len = baf2sql_get_sqlite_cache_filename(sqliteBytes, 0, filenameBytes);
        sqliteBytes = new byte[len];
        len = baf2sql_get_sqlite_cache_filename(sqliteBytes, len, filenameBytes);
        return Encoding.UTF8.GetString(sqliteBytes, 0, sqliteBytes.Length - 1);
    }

    /// <summary>
    /// UTF-8 bytes plus one trailing zero byte as a C string terminator; a three-byte path gives a
    /// four-byte array.
    /// </summary>
    private static byte[] GetFileBytes(string filePath)
    {
        var bytes = Encoding.UTF8.GetBytes(filePath);
        var filenameBytes = new byte[bytes.Length + 1];
        Array.Copy(bytes, filenameBytes, bytes.Length);
        return filenameBytes;
    }

    /// <summary>
    /// Asks the element count first and sizes the array from it; a count of zero yields an empty
    /// array, which the callers report as a missing spectrum.
    /// </summary>
    private static double[] GetBafDoubleArray(ulong handle, ulong id)
    {
        ulong length = 0;
        baf2sql_array_get_num_elements(handle, id, ref length);
        var mzs = new double[length];
        baf2sql_array_read_double(handle, id, mzs);
        return mzs;
    }

    #endregion

    #region Implemented Members

    public int FirstScanNumber => _firstScanNumber;

    public int LastScanNumber => _lastScanNumber;

    public string FilePath { get; set; }

    public int BafScanMode { get; set; }

    /// <summary>
    /// Scan info is built first, so an unknown scan number fails there before any array is read.
    /// </summary>
    public async Task<CentroidScanInfo> GetCentroidScanInfo(int scanNumber, CancellationToken cancellationToken = new CancellationToken())
    {
        
        var scanInfo = await GetScanInfo(scanNumber, cancellationToken);
        return new CentroidScanInfo(await GetCentroidScanData(scanNumber, cancellationToken), scanInfo);
    }

    /// <summary>
    /// The semaphore is taken before the lookup and released on each path: directly before the
    /// throw for an unknown scan, otherwise in the finally once both line arrays are read.
    /// </summary>
    public async Task<ICentroidSpectrum> GetCentroidScanData(int scanNumber, CancellationToken cancellationToken = new CancellationToken())
    {
        _semaphoreSlim.Wait();
        var spectra = GetSpecrta(scanNumber);
        if (spectra == null)
        {
            _semaphoreSlim.Release();
            throw new NoCentroidSpectrumException(scanNumber);
        }
       
        var outputMzs = Array.Empty<double>();
        var outputIntensities = Array.Empty<double>();

        await Task.Run(() =>
        {
            try
            {
                outputMzs = GetBafDoubleArray(_handle, Convert.ToUInt64(spectra.LineMzId));
                outputIntensities = GetBafDoubleArray(_handle, Convert.ToUInt64(spectra.LineIntensityId));
            }
            finally
            {
                _semaphoreSlim.Release();
            }
            

        });
        // An empty m/z or intensity array counts as no centroid spectrum for this scan.
        if(outputMzs.Length == 0 || outputIntensities.Length == 0)
            throw new NoCentroidSpectrumException(scanNumber);


        // The third array has the same length as the m/z array and holds only zeros.
        return new CentroidSpectrum(outputMzs, outputIntensities, new double[outputMzs.Length], null);
    }

    Task<double> IInstrumentDataFileReader.GetIsolationWindowWidth(int scanNumber)
    {
        throw new NotImplementedException();
    }

    public async Task<ProfileScanInfo> GetProfileScanInfo(int scanNumber, CancellationToken cancellationToken = new CancellationToken())
    {
        var scanInfo = await GetScanInfo(scanNumber, cancellationToken);
        return new ProfileScanInfo(await GetProfileScanData(scanNumber, cancellationToken), scanInfo);
    }

    /// <summary>
    /// Same locking and failure rules as GetCentroidScanData, but reads the profile arrays instead
    /// of the line arrays.
    /// </summary>
    public async Task<IProfileSpectrum> GetProfileScanData(int scanNumber, CancellationToken cancellationToken = new CancellationToken())
    {
        _semaphoreSlim.Wait();
        var spectra = GetSpecrta(scanNumber);
        if (spectra == null)
        {
            _semaphoreSlim.Release();
            throw new NoProfileSpectrumException(scanNumber);
        }
        var outputMzs = Array.Empty<double>();
        var outputIntensities = Array.Empty<double>();

        await Task.Run(() =>
        {
            try
            {
                outputMzs = GetBafDoubleArray(_handle, Convert.ToUInt64(spectra.ProfileMzId));
                outputIntensities = GetBafDoubleArray(_handle, Convert.ToUInt64(spectra.ProfileIntensityId));
            }
            finally
            {
                _semaphoreSlim.Release();
            }
            

        });
        if(outputMzs.Length == 0 || outputIntensities.Length == 0)
            throw new NoProfileSpectrumException(scanNumber);


        return new ProfileSpectrum(outputMzs, outputIntensities, null);
    }

    /// <summary>
    /// First throws InvalidOperationException when no row has this Id.
    /// </summary>
    public async Task<IScanInfo?> GetScanInfo(int scanNumber, CancellationToken cancellationToken = new CancellationToken())
    {
        var spectra = _bafSpectra.Where(x => x.Id == scanNumber).First();
        // MsLevel 0 maps to level 1 and any other value to level 2, so MsLevel 1 gives Level 2.
        int level = spectra.MsLevel == 0 ? 1 : 2;
        // The remaining fields get fixed values; none are read from the file.
        var info = new ScanInfo(scanNumber, spectra.RetentionTime)
        {
            DetectionType = DetectionType.Unknown,
            PeakDataType = PeakDataType.Any,
            Level = level,
            Resolution = 0,
            ScanMode = ScanMode.Full,
            CompensationVoltage = 1,
            SourceFragmentationEnergy = 1
        };

        // Precursors are only looked up for level-2 scans whose row has a ParentId.
        if (info.Level != 1 && spectra.ParentId != null)
        {
            info.Precursors = await Task.Run(() => GetScanPrecursors(spectra.ParentId.Value), cancellationToken);
        }

        return info;
    }

    /// <summary>
    /// Returns a list with one precursor built with the activation name "CID".
    /// </summary>
    private ICollection<IScanPrecursor> GetScanPrecursors(int spectraId)
    {
        var spectra = GetSpecrta(spectraId);

        var precursor = new ScanPrecursor("CID");
        
        return new List<IScanPrecursor>() {precursor};
    }
    
    /// <summary>
    /// Returns the first row whose Id equals the scan number, or null when none does.
    /// </summary>
    private BafSpectra? GetSpecrta(int scanNumber)
    {
        var s = _bafSpectra.Where(x => x.Id == scanNumber);
        if (s.Any())
            return s.First();
       return null;
    }

    /// <summary>
    /// Covers every cached spectrum; the trace uses each row's SumIntensity.
    /// </summary>
    public async Task<ITimeScanIntensityData> GetTotalIonChromatogram(IScanFilterRules? scanFilter = null, CancellationToken cancellationToken = new CancellationToken())
    {
        return await GetChromatogram(ChromatogramTraceType.TIC, scanFilter: scanFilter);
    }

    /// <summary>
    /// Same as the total ion chromatogram but uses each row's MaxIntensity.
    /// </summary>
    public async Task<ITimeScanIntensityData> GetBasePeakChromatogram(IScanFilterRules? scanFilter = null, CancellationToken cancellationToken = new CancellationToken())
    {
        return await GetChromatogram(ChromatogramTraceType.BasePeak, scanFilter: scanFilter);
    }

    private async Task<ITimeScanIntensityData> GetChromatogram(ChromatogramTraceType traceType, Tolerance? massTolerance = null, IScanFilterRules? scanFilter = null)
    {
        return await GetChromatograms(traceType, FirstScanNumber, LastScanNumber, massTolerance, scanFilter);
    }

    /// <summary>
    /// The scan bounds only set the lists' starting capacity; every cached row is visited in the
    /// order the query returned it.
    /// </summary>
    private async Task<ITimeScanIntensityData> GetChromatograms(ChromatogramTraceType traceType, int firstScanNumber, int lastScanNumber, Tolerance? massTolerance = null,
        IScanFilterRules? scanFilter = null)
    {
        var times = new List<double>(lastScanNumber);
        var scans = new List<int>(lastScanNumber);
        var intensities = new List<double>(lastScanNumber);
        
        foreach (var spectra in _bafSpectra)
        {
            if (scanFilter is not null)
            {
                // With a filter, a full ScanInfo is built for each row so the filter can test it.
                if (scanFilter.PassesFilter(await GetScanInfo(spectra.Id)))
                {
                    AddSpectraInfo(traceType, times, scans, intensities, spectra);
                }
            }
            else
            {
                AddSpectraInfo(traceType, times, scans, intensities, spectra);
            }
        }
        

        return new TimeScanIntensityData(times.ToArray(), scans.ToArray(), intensities.ToArray(), traceType);
    }

    /// <summary>
    /// The three lists grow together, so index i in each describes the same spectrum; trace types
    /// other than TIC and BasePeak throw NotImplementedException.
    /// </summary>
    private static void AddSpectraInfo(ChromatogramTraceType traceType, List<double> times, List<int> scans, List<double> intensities, BafSpectra spectra)
    {
        times.Add(spectra.RetentionTime);
        scans.Add(spectra.Id);
        intensities.Add(traceType switch
        {
            ChromatogramTraceType.TIC => spectra.SumIntensity,
            ChromatogramTraceType.BasePeak => spectra.MaxIntensity,
            _ => throw new NotImplementedException()
        });
    }

    public Task<DateTime?> GetDateAcquired(CancellationToken token = new CancellationToken())
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Cancellation is checked before the loop and before each scan, and the token is passed on to
    /// GetScanInfo.
    /// </summary>
    public async IAsyncEnumerable<IScanInfo> GetScanInfos(IScanFilterRules? scanFilter = null, [EnumeratorCancellation] CancellationToken cancellationToken = new CancellationToken())
    {
        cancellationToken.ThrowIfCancellationRequested();
        for (int i = FirstScanNumber; i <= LastScanNumber; i++)
        {
            cancellationToken.ThrowIfCancellationRequested();
                
            var currentScanInfo = await GetScanInfo(i,cancellationToken);
            if (scanFilter is not null)
            {
                if(scanFilter.PassesFilter(currentScanInfo))
                    yield return currentScanInfo;
            }
            else
            {
                yield return currentScanInfo;
            }
        }
    }
    
    /// <summary>
    /// Hands this reader and the filter to the shared utility, which builds the sequence.
    /// </summary>
    public IAsyncEnumerable<CentroidScanInfo> GetCentroidScans(IScanFilterRules? scanFilter = null, CancellationToken cancellationToken = new CancellationToken())
    {
        return InstrumentDataFileReaderUtility.GetCentroidScans(this, scanFilter, cancellationToken);
    }
    
    public IAsyncEnumerable<ProfileScanInfo> GetProfileScans(IScanFilterRules? scanFilter = null, CancellationToken cancellationToken = new CancellationToken())
    {
        return InstrumentDataFileReaderUtility.GetProfileScans(this, scanFilter, cancellationToken);
    }
    
    public Task<ITimeScanIntensityData> GetSelectedIonChromatogram(Range<double> mzRange, IScanFilterRules? scanFilter = null, CancellationToken cancellationToken = new CancellationToken())
    {
        return InstrumentDataFileReaderUtility.GetSelectedIonChromatogram(this, mzRange, scanFilter, cancellationToken);
    }

    /// <summary>
    /// Only the native storage is closed here; the SQLite connection was already closed in the
    /// constructor.
    /// </summary>
    public void Dispose()
    {
        baf2sql_array_close_storage(_handle);
    }

    public Task<ICollection<IScanFilterRules>> GetScanFilters(ITolerance? precursorTolerance = null, ITolerance? otherTolerances = null, CancellationToken cancellationToken = default)
    {
        return InstrumentDataFileReaderUtility.GetScanFilters(this, precursorTolerance, otherTolerances, cancellationToken);
    }

    /// <summary>
    /// Passes the averager given to the constructor, which is null when none was supplied.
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

    #endregion

    #region Sqlite

    /// <summary>
    /// One row of the Spectra and AcquisitionKeys join; Id is the scan number, and the four long
    /// ids name arrays in the native storage, converted to ulong when read.
    /// </summary>
    class BafSpectra
    {
        public int Id { get; set; }
        public int? ParentId { get; set; }
        public double RetentionTime { get; set; }
        public int MsLevel { get; set; }
        public double MaxIntensity { get; set; }
        public double SumIntensity { get; set; }

        public long LineMzId { get; set; }

        public long LineIntensityId { get; set; }

        public long ProfileMzId { get; set; }

        public long ProfileIntensityId { get; set; }
    }

    #endregion
}
