/*
 * Reads a TSF acquisition through two channels: the native timsdata library, opened on the file's
 * directory, supplies peak and profile arrays, while SQLite queries on the file itself supply
 * frame metadata, spectrum flags and precursor rows. The constructor loads every row of Frames
 * into memory, rescales each retention time and records the smallest and largest frame Id, so scan
 * info and chromatograms are answered from that list. Spectrum reads pass through a single-slot
 * semaphore and a grow-and-retry buffer loop against the native handle, which stays open until
 * Dispose. Averaging and the remaining collection queries are handed to
 * InstrumentDataFileReaderUtility along with this reader.
 */
using SQLite;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using TopDown.MassSpectrometry;
using TopDown.SpectralProcessing;

namespace TopDown.IO.Tsf
{
    /// <summary>
    /// Implements IInstrumentDataFileReaderExtended over one native handle and one in-memory frame
    /// list; dispose it to close the handle.
    /// </summary>
    public class TsfReader : IInstrumentDataFileReaderExtended
    {
        /// <summary>
        /// Native handle returned by tsf_open and passed to every native call; the constructor
        /// rejects zero as a failed open.
        /// </summary>
        ulong _handle;
        /// <summary>
        /// Every row of the Frames table in query order, with RetentionTime already divided by 60;
        /// GetFrame, GetScanInfo and the chromatogram loop all search or walk this list.
        /// </summary>
        ICollection<TsfFrame> _tsfFrames;
        /// <summary>
        /// Smallest and largest frame Id, which bound GetScanInfos and the full-range
        /// chromatograms.
        /// </summary>
        int _firstScanNumber;
        int _lastScanNumber;
        /// <summary>
        /// True only when the GlobalMetadata key HasLineSpectra has value 1; when false, centroid
        /// reads throw NoCentroidSpectrumException before touching the native library.
        /// </summary>
        bool _hasLineSpectra;
        /// <summary>
        /// True only when the GlobalMetadata key HasProfileSpectra has value 1; when false, profile
        /// reads throw NoProfileSpectrumException.
        /// </summary>
        bool _hasProfileSpectra;
        /// <summary>
        /// Averages the reader's spectra for AverageProfile and AverageCentroid; given by the caller,
        /// as the library itself brings none.
        /// </summary>
        IAverager _averager;
        /// <summary>
        /// Opens the data directory; the constructor passes 1 for ignore_calibrator_ami and treats
        /// a zero return as failure.
        /// </summary>
        [DllImport("timsdata", CallingConvention = CallingConvention.Cdecl)]
        static extern ulong tsf_open([MarshalAs(UnmanagedType.LPStr)] string filename, int ignore_calibrator_ami);
        /// <summary>
        /// Fills up to len index and intensity entries for frame id and returns the count the frame
        /// needs; callers retry with a larger len when the return exceeds it.
        /// </summary>
        [DllImport("timsdata", CallingConvention = CallingConvention.Cdecl)]
        static extern int tsf_read_line_spectrum_v2(
            ulong handle, long id,
            IntPtr index_array, IntPtr intensity_array, int len);
        /// <summary>
        /// Converts len index values of frame id into m/z values written to the second buffer; both
        /// the centroid and profile paths use it.
        /// </summary>
        [DllImport("timsdata", CallingConvention = CallingConvention.Cdecl)]
        static extern void tsf_index_to_mz(
        ulong handle, long id,
        IntPtr index_buf, IntPtr intensity_mz, int len);
        [DllImport("timsdata", CallingConvention = CallingConvention.Cdecl)]
        static extern void tsf_close(ulong handle);
        /// <summary>
        /// Fills up to len integer intensities and returns the needed count, handled with the same
        /// retry pattern as line spectra.
        /// </summary>
        [DllImport("timsdata", CallingConvention = CallingConvention.Cdecl)]
        static extern int tsf_read_profile_spectrum_v2(
            ulong handle, long id,
            IntPtr intensity_array, int len);

        /// <summary>
        /// Single-slot gate so only one native spectrum read runs at a time; it is taken with a
        /// blocking Wait before each read and released in the read's finally block or on the
        /// frame-not-found path.
        /// </summary>
        SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1);
        /// <summary>
        /// Throws DirectoryNotFoundException when the path has no directory part and
        /// InvalidDataException when tsf_open returns zero; only then is filePath opened read-only
        /// as a SQLite database.
        /// </summary>
        public TsfReader(string filePath, IAverager averager = null)
        {
            FilePath = filePath;
            _averager = averager;
            var directoryName = Path.GetDirectoryName(filePath) ?? throw new DirectoryNotFoundException("Directory not found.");
            // The native library is opened on the containing directory, while SQLite below opens
            // the file path itself.
            _handle = tsf_open(directoryName, 1);
            if (_handle == 0)
            {
                throw new InvalidDataException($"Can't access {filePath}.");
            }
            _tsfFrames = new List<TsfFrame>();
            // Default kept when Frames has no rows; otherwise every row overwrites it.
            TsfScanMode = 1;
            using (var conn = new SQLiteConnection(filePath, true))
            {
                var sql = "SELECT Id as Id" +
                    ", Time as RetentionTime" +
                    ", NumPeaks as PeakCount" +
                    ", MsMsType as MsMsType" +
                    ", ScanMode as ScanMode" +
                    ", MaxIntensity as MaxIntensity" +
                    ", SummedIntensities as SummedIntensities" +
                    " FROM Frames;";
                var resultIterator = conn.Query<TsfFrame>(sql);
                foreach (var row in resultIterator)
                {
                    // Divides the stored time by 60, so a frame stored at 90 is kept as 1.5.
                    var retentionTime = row.RetentionTime / 60;
                    row.RetentionTime = retentionTime;
                    _tsfFrames.Add(row);
                    // Each row overwrites TsfScanMode, so the last frame's ScanMode decides which
                    // precursor table GetScanPrecursors reads.
                    TsfScanMode = row.ScanMode;
                }

                // Only the HasLineSpectra and HasProfileSpectra keys are used; a missing key
                // leaves its flag false, and any value other than 1 also means false.
                foreach (var row in conn.Query<GlobalMetadata>("SELECT Key as Id" +
                    ", Value as Value" +
                    " FROM GlobalMetadata;"))
                {
                    if (row.Id == "HasLineSpectra")
                    {
                        _hasLineSpectra = row.Value == 1;
                    }

                    if (row.Id == "HasProfileSpectra")
                    {
                        _hasProfileSpectra = row.Value == 1;
                    }
                }
            }
            // Min and Max throw InvalidOperationException when Frames has no rows, so a file
            // without frames fails here after the handle is already open.
            _firstScanNumber = _tsfFrames.Min(x => x.Id);
            _lastScanNumber = _tsfFrames.Max(x => x.Id);
        }

        public int FirstScanNumber => _firstScanNumber;

        public int LastScanNumber => _lastScanNumber;

        public string FilePath { get; set; }

        /// <summary>
        /// Scan mode of the last frame row, starting at 1; GetScanPrecursors maps 8 and 9 to other
        /// precursor tables.
        /// </summary>
        public int TsfScanMode { get; set; }

        /// <summary>
        /// Closes the native handle opened by the constructor; the frame list and flags stay in
        /// memory.
        /// </summary>
        public void Dispose()
        {
            tsf_close(_handle);
        }

        /// <summary>
        /// Reads a frame's line spectrum, converts its indices to m/z and widens intensities from
        /// float to double. The flag check happens before the semaphore is taken; an unknown scan
        /// number releases it and throws.
        /// </summary>
        public async Task<ICentroidSpectrum> GetCentroidScanData(int scanNumber, CancellationToken cancellationToken = default)
        {
            if (!_hasLineSpectra)
            {
                throw new NoCentroidSpectrumException(scanNumber);
            }
            _semaphoreSlim.Wait();
            var frame = GetFrame(scanNumber);
            if (frame == null)
            {
                _semaphoreSlim.Release();
                throw new NoCentroidSpectrumException(scanNumber);
            }
            // Placeholders replaced only by a successful read; when PeakCount is zero they are
            // ignored and an empty spectrum is returned instead.
            double[] outputMzs = new double[1];
            float[] outputIntensities = new float[1];
            bool findingLength = true;
            int length = 1;
            // The native calls run on the thread pool while the semaphore taken above stays held;
            // the finally releases it even if a native call or the size check throws.
            await Task.Run(() =>
            {
                try
                {
                    if (frame.PeakCount == 0)
                    {
                        findingLength = false;
                    }
                    // Grow-and-retry: for a frame with 500 peaks the first call with length 1
                    // returns 500, length becomes 500, and the second call returns 500, which is
                    // not above 500, so the data is copied.
                    while (findingLength)
                    {
                        var buffer2 = Marshal.AllocHGlobal(length * sizeof(Double));
                        var buffer3 = Marshal.AllocHGlobal(length * sizeof(float));
                        var requiredLength = tsf_read_line_spectrum_v2(_handle, scanNumber, buffer2, buffer3, length);
                        if (requiredLength > length)
                        {
                            // Caps the retry size; a request above 16,777,216 entries throws
                            // instead of allocating.
                            length = ValidateRequiredLength(requiredLength);
                        }
                        else
                        {
                            var indices = new double[length];
                            outputIntensities = new float[length];
                            Marshal.Copy(buffer3, outputIntensities, 0, length);
                            // indices receives a managed copy, but tsf_index_to_mz reads the
                            // values straight from buffer2, so the conversion must run before
                            // buffer2 is freed below.
                            Marshal.Copy(buffer2, indices, 0, length);
                            var buffer4 = Marshal.AllocHGlobal(length * sizeof(Double));
                            var mzs = new double[length];
                            tsf_index_to_mz(_handle, scanNumber, buffer2, buffer4, length);
                            Marshal.Copy(buffer4, mzs, 0, length);
                            outputMzs = mzs;
                            Marshal.FreeHGlobal(buffer4);
                            findingLength = false;
                        }
                        // Both buffers are freed on every pass, so a retry allocates fresh buffers
                        // of the new length.
                        Marshal.FreeHGlobal(buffer2);
                        Marshal.FreeHGlobal(buffer3);
                    }
                }
                finally
                {
                    _semaphoreSlim.Release();
                }
            });
            if (frame.PeakCount == 0)
            {
                // Zero peaks yields three empty arrays without any native read.
                return new CentroidSpectrum(new double[] { }, new double[] { }, new double[] { }, null);
            }
            // The third array is zero-filled with one entry per m/z value.
            return new CentroidSpectrum(outputMzs, Array.ConvertAll(outputIntensities, x => (double)x), new double[outputMzs.Length], null);
        }

        /// <summary>
        /// Fetches the scan header before the data, so an unknown scan number throws from
        /// GetScanInfo before any spectrum read.
        /// </summary>
        public async Task<CentroidScanInfo> GetCentroidScanInfo(int scanNumber, CancellationToken cancellationToken = default)
        {
            if (!_hasLineSpectra)
            {
                throw new NoCentroidSpectrumException(scanNumber);
            }
            var scanInfo = await GetScanInfo(scanNumber, cancellationToken);
            var spec = await GetCentroidScanData(scanNumber, cancellationToken);
            return new CentroidScanInfo(spec, scanInfo);
        }

        Task<double> IInstrumentDataFileReader.GetIsolationWindowWidth(int scanNumber)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reads a frame's profile intensities and derives each point's m/z from its position
        /// through tsf_index_to_mz. Flag, semaphore and zero-peak handling follow
        /// GetCentroidScanData.
        /// </summary>
        public async Task<IProfileSpectrum> GetProfileScanData(int scanNumber, CancellationToken cancellationToken = default)
        {
            if (!_hasProfileSpectra)
            {
                throw new NoProfileSpectrumException(scanNumber);
            }
            _semaphoreSlim.Wait();
            var frame = GetFrame(scanNumber);
            if (frame == null)
            {
                _semaphoreSlim.Release();
                throw new NoProfileSpectrumException(scanNumber);
            }
            int[] outputIntensities = new int[1];
            double[] outputMzs = new double[1];
            bool findingLength = true;
            int length = 1;
            await Task.Run(() =>
            {
                try
                {
                    if (frame.PeakCount == 0)
                    {
                        findingLength = false;
                    }
                    while (findingLength)
                    {
                        // Unlike the centroid loop, the copy and the index table are built on
                        // every pass, including one that ends in a retry, so the kept intensities
                        // come from the final pass at the final length.
                        var buffer2 = Marshal.AllocHGlobal(length * sizeof(int));
                        var requiredLength = tsf_read_profile_spectrum_v2(_handle, scanNumber, buffer2, length);
                        outputIntensities = new int[length];
                        Marshal.Copy(buffer2, outputIntensities, 0, length);
                        var indices = new double[length];

                        // Profile points carry no stored index, so the index array is 0 to
                        // length-1; the fourth point is passed to the converter as index 3.0.
                        for (int x = 0; x < length; x++)
                        {
                            indices[x] = x;
                        }

                        // Pinning keeps the managed array fixed while the native converter reads
                        // it through a raw pointer; the pin is released at the end of each pass.
                        var indices2 = GCHandle.Alloc(indices, GCHandleType.Pinned);
                        var indices2pointer = indices2.AddrOfPinnedObject();
                        if (requiredLength > length)
                        {
                            length = ValidateRequiredLength(requiredLength);
                        }
                        else
                        {
                            var buffer3 = Marshal.AllocHGlobal(length * sizeof(Double));
                            var mzs = new double[length];
                            tsf_index_to_mz(_handle, scanNumber, indices2pointer, buffer3, length);

                            Marshal.Copy(buffer3, mzs, 0, length);
                            outputMzs = mzs;
                            Marshal.FreeHGlobal(buffer3);
                            findingLength = false;
                        }
                        indices2.Free();
                        Marshal.FreeHGlobal(buffer2);
                    }
                }
                finally
                {
                    _semaphoreSlim.Release();
                }
            });
            if (frame.PeakCount == 0)
            {
                return new ProfileSpectrum(new double[] { }, new double[] { }, null);
            }
            // Integer intensities are widened to double, one per m/z value.
            return new ProfileSpectrum(outputMzs, Array.ConvertAll(outputIntensities, x => (double)x), null);


        }

        /// <summary>
        /// Linear search of the frame list; returns the first frame with that Id, or null when none
        /// matches, which the spectrum readers turn into their no-spectrum exceptions.
        /// </summary>
        TsfFrame? GetFrame(int scanNumber)
        {
            var possibleFrame = _tsfFrames.Where(x => x.Id == scanNumber);
            if (possibleFrame.Any())
            {
                return possibleFrame.First();
            }
            return null;
        }

        /// <summary>
        /// Same order as the centroid version: flag check, then header, then profile data.
        /// </summary>
        public async Task<ProfileScanInfo> GetProfileScanInfo(int scanNumber, CancellationToken cancellationToken = default)
        {
            if (!_hasProfileSpectra)
            {
                throw new NoProfileSpectrumException(scanNumber);
            }
            var scanInfo = await GetScanInfo(scanNumber, cancellationToken);
            var spec = await GetProfileScanData(scanNumber, cancellationToken);
            return new ProfileScanInfo(spec, scanInfo);
        }

        /// <summary>
        /// Passes a native size request through unchanged unless it exceeds 16 * 1024 * 1024
        /// entries, in which case a plain Exception is thrown.
        /// </summary>
        private static int ValidateRequiredLength(int required_len)
        {
            const int MAX_ARRAY_SIZE = 16 * 1024 * 1024;
            if (required_len > MAX_ARRAY_SIZE)
            {
                throw new Exception("Maximum expected frame size exceeded.");
            }
            return required_len;
        }

        /// <summary>
        /// Builds scan info from the in-memory frame row; First throws InvalidOperationException
        /// when no frame has the Id. MsMsType 0 gives level 1 and any other value gives level 2,
        /// while the detection, resolution, mode and voltage fields get fixed values rather than
        /// values read from the file.
        /// </summary>
        public async Task<IScanInfo> GetScanInfo(int scanNumber, CancellationToken cancellationToken = default)
        {
            var frame = _tsfFrames.Where(x => x.Id == scanNumber).First();
            int level = frame.MsMsType == 0 ? 1 : 2;
            var info = new ScanInfo(scanNumber, frame.RetentionTime)
            {
                DetectionType = DetectionType.Unknown,
                PeakDataType = PeakDataType.Any,
                Level = level,
                Resolution = 0,
                ScanMode = ScanMode.Full,
                CompensationVoltage = 1,
                SourceFragmentationEnergy = 1
            };
            if (info.Level != 1)
            {
                // Only non-level-1 scans query SQLite for precursors, on the thread pool with the
                // caller's token.
                info.Precursors = await Task.Run(() => GetScanPrecursors(frame.Id), cancellationToken);
            }
            return info;
        }

        /// <summary>
        /// Returns a one-item list built from the first precursor-table row whose Frame equals
        /// frameId; First throws when no row exists. Each call opens its own SQLite connection on
        /// FilePath.
        /// </summary>
        ICollection<IScanPrecursor> GetScanPrecursors(int frameId)
        {
            var precursor = new ScanPrecursor("CID");
            FrameMsMsInfo frameMsMsInfo;
            string tableName = "FrameMsMsInfo";
            // Mode 1 and any unlisted mode read FrameMsMsInfo; 8 reads PasefFrameMsMsInfo and 9
            // reads DiaFrameMsMsInfo.
            switch (TsfScanMode)
            {
                case 1:
                    tableName = "FrameMsMsInfo";
                    break;
                case 8:
                    tableName = "PasefFrameMsMsInfo";
                    break;
                case 9:
                    tableName = "DiaFrameMsMsInfo";
                    break;
            }
            using (var conn = new SQLiteConnection(FilePath, true))
            {
                // The table name comes only from the fixed switch above, and the frame Id is bound
                // as a query parameter.
                var sql = $"Select * From {tableName} where Frame = ? ;";
                frameMsMsInfo = conn.Query<FrameMsMsInfo>(sql, frameId).First();
            }
            // TriggerMass fills both the target and the monoisotopic m/z, and the activation label
            // is the fixed string CID.
            precursor.TargetMz = frameMsMsInfo.TriggerMass;
            precursor.MonoisotopicMz = frameMsMsInfo.TriggerMass;
            precursor.Charge = frameMsMsInfo.PrecursorCharge;
            // The isolation width is split evenly, so a width of 3 gives offsets of 1.5 below and
            // 1.5 above.
            precursor.IsolationWindowLowerOffset = frameMsMsInfo.IsolationWidth / 2;
            precursor.IsolationWindowUpperOffset = frameMsMsInfo.IsolationWidth / 2;
            return new List<IScanPrecursor>
            {
                precursor
            };
        }

        /// <summary>
        /// Full-run TIC from each frame's stored SummedIntensities, without reading any spectrum.
        /// </summary>
        public async Task<ITimeScanIntensityData> GetTotalIonChromatogram(IScanFilterRules? scanFilter = null, CancellationToken cancellationToken = default)
        {
            return await GetChromatogram(ChromatogramTraceType.TIC, null, scanFilter);
        }

        /// <summary>
        /// Full-run base peak trace from each frame's stored MaxIntensity.
        /// </summary>
        public async Task<ITimeScanIntensityData> GetBasePeakChromatogram(IScanFilterRules? scanFilter = null, CancellationToken cancellationToken = default)
        {
            return await GetChromatogram(ChromatogramTraceType.BasePeak, null, scanFilter);
        }

        /// <summary>
        /// Fixes the range to the first and last frame Ids found by the constructor.
        /// </summary>
        async Task<ITimeScanIntensityData> GetChromatogram(
            ChromatogramTraceType traceType,
            Tolerance? massTolerance = null,
            IScanFilterRules? scanFilter = null
        )
        {
            return await GetChromatograms(traceType, _firstScanNumber, _lastScanNumber, massTolerance, scanFilter);
        }

        /// <summary>
        /// Walks every frame in load order and appends time, Id and intensity to three parallel
        /// lists that stay index-aligned, so point i of each array describes the same frame. The
        /// lists are pre-sized from lastScanNumber.
        /// </summary>
        async Task<ITimeScanIntensityData> GetChromatograms(
            ChromatogramTraceType traceType,
            int firstScanNumber,
            int lastScanNumber,
            Tolerance? massTolerance = null,
            IScanFilterRules? scanFilter = null
        )
        {
            var times = new List<double>(lastScanNumber);
            var scans = new List<int>(lastScanNumber);
            var intensities = new List<double>(lastScanNumber);
            foreach (var frame in _tsfFrames)
            {
                // With a filter, each frame's scan info is built first, and for fragment frames
                // that also reads precursors from SQLite, so filtered traces cost one query per
                // fragment frame.
                if (scanFilter != null)
                {
                    var msNScanInfo = await GetScanInfo(frame.Id);
                    if (scanFilter.PassesFilter(msNScanInfo))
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
        /// Appends one chromatogram point; TIC takes SummedIntensities, BasePeak takes
        /// MaxIntensity, and any other trace type throws NotImplementedException.
        /// </summary>
        private static void AddFrameInfo(
            ChromatogramTraceType traceType,
            List<double> times,
            List<int> scans,
            List<double> intensities,
            TsfFrame frame)
        {
            times.Add(frame.RetentionTime);
            scans.Add(frame.Id);

            switch (traceType)
            {
                case ChromatogramTraceType.TIC:
                    intensities.Add(frame.SummedIntensities);
                    break;
                case ChromatogramTraceType.BasePeak:
                    intensities.Add(frame.MaxIntensity);
                    break;
                default:
                    throw new NotImplementedException();
            }

        }

        public Task<DateTime?> GetDateAcquired(CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Yields scan info for each integer from FirstScanNumber to LastScanNumber, skipping those
        /// the filter rejects; every number in that range must match a frame, since GetScanInfo
        /// throws otherwise. Cancellation is checked before each scan.
        /// </summary>
        public async IAsyncEnumerable<IScanInfo> GetScanInfos(IScanFilterRules? scanFilter = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            IScanInfo? scan = null;

            try
            {
                for (var i = FirstScanNumber; i <= LastScanNumber; i++)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    scan = await GetScanInfo(i);
                    if (scanFilter != null && !scanFilter.PassesFilter(scan)) continue;

                    yield return scan;
                }
            }
            finally
            {
                scan = null;
            }
        }

        /// <summary>
        /// This and the next three methods hand this reader and their arguments to
        /// InstrumentDataFileReaderUtility.
        /// </summary>
        public IAsyncEnumerable<CentroidScanInfo> GetCentroidScans(IScanFilterRules? scanFilter = null, CancellationToken cancellationToken = default)
        {
            return InstrumentDataFileReaderUtility.GetCentroidScans(this, scanFilter, cancellationToken);
        }

        public IAsyncEnumerable<ProfileScanInfo> GetProfileScans(IScanFilterRules? scanFilter = null, CancellationToken cancellationToken = default)
        {
            return InstrumentDataFileReaderUtility.GetProfileScans(this, scanFilter, cancellationToken);
        }

        public Task<ITimeScanIntensityData> GetSelectedIonChromatogram(Range<double> mzRange, IScanFilterRules? scanFilter = null, CancellationToken cancellationToken = default)
        {
            return InstrumentDataFileReaderUtility.GetSelectedIonChromatogram(this, mzRange, scanFilter, cancellationToken);
        }

        public Task<ICollection<IScanFilterRules>> GetScanFilters(ITolerance? precursorTolerance = null, ITolerance? otherTolerances = null, CancellationToken cancellationToken = default)
        {
            return InstrumentDataFileReaderUtility.GetScanFilters(this, precursorTolerance, otherTolerances, cancellationToken);
        }

        /// <summary>
        /// All six averaging overloads pass _averager along with this reader, so their results
        /// depend on the averager given to the constructor.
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
        /// Row shape for the Frames query; property names match the SQL aliases so SQLite fills
        /// them by name, and RetentionTime is rewritten after loading.
        /// </summary>
        class TsfFrame
        {
            public int Id { get; set; }
            public double RetentionTime { get; set; }
            public int PeakCount { get; set; }
            public int MsMsType { get; set; }
            public int ScanMode { get; set; }
            public double MaxIntensity { get; set; }
            public double SummedIntensities { get; set; }
        }

        /// <summary>
        /// Row shape for the precursor tables read with Select *, so property names must match
        /// those tables' column names.
        /// </summary>
        class FrameMsMsInfo
        {
            public int Frame { get; set; }
            public int PrecursorCharge { get; set; }
            public double TriggerMass { get; set; }
            public double IsolationWidth { get; set; }
            public double CollisionEnergy { get; set; }
            public int Parent { get; set; }
        }

        class TsfPrecursor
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
        /// The Key column is aliased to Id in the query; Value is read as an integer and compared
        /// to 1.
        /// </summary>
        class GlobalMetadata
        {
            public string Id { get; set; }
            public int Value { get; set; }
        }
    }
}
