/*
 * Reads centroided frames from an acquisition directory through the native timsdata library and
 * serves them through the instrument reader interface. The constructor opens a native handle on
 * the file's parent directory and loads every row of the SQLite Frames table into memory,
 * converting retention times to minutes. Chromatograms, scan numbers and scan levels come from
 * that in-memory list. Peaks are read per frame with a grow-and-retry native buffer loop.
 * Precursor details are queried from SQLite on demand for non-MS1 frames, while enumeration,
 * filtering and averaging go through InstrumentDataFileReaderUtility, and Dispose closes the
 * native handle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using SQLite;
using TopDown.MassSpectrometry;
using TopDown.SpectralProcessing;

namespace TopDown.IO.Tsf
{
    /// <summary>
    /// Holds one native handle and the cached frame rows for its whole lifetime; the handle stays
    /// open until Dispose, and every read method relies on the constructor having finished.
    /// </summary>
    public class NativeTsfReader : IInstrumentDataFileReaderExtended
    {
        /// <summary>
        /// Takes the acquisition directory path and returns a handle; the constructor treats a zero
        /// handle as failure and always passes 0 as the second argument.
        /// </summary>
        [DllImport("timsdata", CallingConvention = CallingConvention.Cdecl)]
        private static extern ulong tsf_open(string filename, int ignore_calibrator_ami);

        /// <summary>
        /// Fills up to len peak indices and intensities for frame id and returns the frame's full
        /// peak count, which can be larger than len.
        /// </summary>
        [DllImport("timsdata", CallingConvention = CallingConvention.Cdecl)]
        private static extern int tsf_read_line_spectrum_v2(ulong handle, long id, IntPtr index_array, IntPtr intensity_array, int len);

        /// <summary>
        /// Converts len peak indices of frame id into m/z values, writing them into the second
        /// buffer.
        /// </summary>
        [DllImport("timsdata", CallingConvention = CallingConvention.Cdecl)]
        private static extern void tsf_index_to_mz(ulong handle, long id, IntPtr index_buf, IntPtr intensity_mz, int len);

        [DllImport("timsdata", CallingConvention = CallingConvention.Cdecl)]
        private static extern void tsf_close(ulong handle);

        /// <summary>
        /// Nonzero once the constructor succeeds, and passed to every native call afterwards.
        /// </summary>
        private ulong _handle;

        /// <summary>
        /// One entry per Frames row with RetentionTime already in minutes; lookups by Id use First,
        /// so an Id that is not in the table throws InvalidOperationException.
        /// </summary>
        private ICollection<TsfFrame> _tsfFrames;
        private int _firstScanNumber;
        private int _lastScanNumber;
        /// <summary>
        /// One-slot semaphore that lets only one GetCentroidScanData call at a time use the native
        /// buffers and handle.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim = new(1);

        /// <summary>
        /// Averages the reader's spectra for AverageProfile and AverageCentroid; given by the caller,
        /// as the library itself brings none.
        /// </summary>
        private IAverager _averager;
        /// <summary>
        /// filePath names the SQLite metadata file itself: its parent directory goes to tsf_open,
        /// while the full path goes to SQLiteConnection, so for dir/file the native library opens
        /// dir and SQLite opens dir/file.
        /// </summary>
        public NativeTsfReader(string filePath, IAverager averager = null)
        {
            FilePath = filePath;
            _averager = averager;
            // GetDirectoryName returns null for a root path, which becomes a
            // DirectoryNotFoundException before any native call is made.
            string directory = Path.GetDirectoryName(filePath) ?? throw new DirectoryNotFoundException("Directory not found.");
            _handle = tsf_open(directory, 0);
            if (_handle == 0)
            {
                throw new IOException("Could not open the acquisition data in directory: " + directory);
            }
            _tsfFrames = new List<TsfFrame>();
            // Default kept only if the Frames table has no rows; each loaded row overwrites it
            // below.
            TsfScanMode = 1;

            using (var conn = new SQLiteConnection(filePath, true))
            {
                // Each alias matches a TsfFrame property name, so sqlite-net maps every column to
                // its property by name.
                var query = "SELECT Id as Id, Time as RetentionTime, NumPeaks as PeakCount, MsMsType as MsMsType, ScanMode as ScanMode, MaxIntensity as MaxIntensity, SummedIntensities as SummedIntensities FROM Frames;";
                var results = conn.Query<TsfFrame>(query);


                foreach (var tsfFrame in results)
                {
                    // Time is stored in seconds and divided by 60, so a frame at 90 s is kept as
                    // 1.5 minutes.
                    double TimeInMinutes = tsfFrame.RetentionTime / 60;
                    tsfFrame.RetentionTime = TimeInMinutes;
                    _tsfFrames.Add(tsfFrame);
                    // Each row overwrites the mode, so the value left is that of the last row
                    // read, and it then applies to every frame's precursor lookup.
                    TsfScanMode = tsfFrame.ScanMode;
                }
            }

            // Min and Max throw InvalidOperationException when no frames were loaded, so an empty
            // Frames table fails the constructor here.
            _firstScanNumber = _tsfFrames.Min(x => x.Id);
            _lastScanNumber = _tsfFrames.Max(x => x.Id);
        }



        #region Private Classes
        /// <summary>
        /// One Frames row; MsMsType 0 marks an MS1 frame throughout this reader, and MaxIntensity
        /// and SummedIntensities feed the base peak and TIC traces.
        /// </summary>
        private class TsfFrame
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
        /// Row of the scan-mode-specific MS/MS info table, filled by Select * and mapped by column
        /// name.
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
        private class TsfPrecursor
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
        #endregion
        public int FirstScanNumber => _firstScanNumber;

        public int LastScanNumber => _lastScanNumber;
        public string FilePath { get; set; }


        /// <summary>
        /// Public and settable, so it decides which MS/MS table GetScanPrecursors queries; values
        /// other than 1, 8 and 9 keep FrameMsMsInfo.
        /// </summary>
        public int TsfScanMode { get; set; }


        /// <summary>
        /// Only the native handle is released; the cached frame rows stay in memory.
        /// </summary>
        public void Dispose()
        {
            tsf_close(_handle); // close data file
        }

        /// <summary>
        /// Starts with one-element buffers; when the native call reports more peaks than fit, the
        /// length grows to that count and the call repeats, and the pass that fits copies
        /// intensities, indices and the m/z values converted from those indices. Example: a
        /// 500-peak frame makes one call with length 1 that returns 500, then one with length 500
        /// that fills the arrays.
        /// </summary>
        public async Task<ICentroidSpectrum> GetCentroidScanData(int scanNumber, CancellationToken cancellationToken = default)
        {
            // extract smallest scanNumber range necessary
            var frame = _tsfFrames.Where(x => x.Id == scanNumber).First();
            // Taken synchronously before the worker task and released in finally, so it is freed
            // even when the oversize check throws.
            _semaphoreSlim.Wait();

            bool findingLength = true;
            int length = 1;// current size of peaks container

            // Placeholders replaced on the pass that fits; they stay one element long only when
            // the loop never runs.
            double[] outputIndexes = new double[length];
            float[] outputIntensities = new float[length];
            double[] outputMzs = new double[length];
            try
            {
                await Task.Run(() =>
                {
                    // A frame recorded with zero peaks skips every native call and ends in the
                    // empty spectrum returned below.
                    if (frame.PeakCount == 0)
                    {
                        findingLength = false;
                    }

                    while (findingLength)
                    {
                        // allocate unmanaged memory for integers (indices of peaks) and floats (intensities of peaks).
                        IntPtr nativeIndexArray = Marshal.AllocHGlobal(length * sizeof(double));
                        IntPtr nativeIntensityArray = Marshal.AllocHGlobal(length * sizeof(float));
                        // All three buffers match the length passed to the native calls, so a call
                        // never writes past an allocation.
                        IntPtr nativeMzArray = Marshal.AllocHGlobal(length * sizeof(double));

                        // calls dll which puts index and intensity values into the unmanaged memory created above. Function returns
                        // actual size of line spectrum. If that number is larger than length -- our estimate -- then we have to allocate
                        // an appropriate buffer and call the function again.
                        int actualNumPeaks = tsf_read_line_spectrum_v2(_handle, // handle to data analysis file
                            scanNumber, // frame id
                            nativeIndexArray, // unmanaged memory to put indexes in
                            nativeIntensityArray, // unmanaged memory to put intensities in
                            length); // length of buffers allocated above

                        //if actual size is bigger than our estimate, reallocate
                        if (actualNumPeaks > length)
                        {
                            // 2 << 23 is 16,777,216 peaks; a larger reported count throws instead
                            // of allocating buffers of that size.
                            if (actualNumPeaks > (2 << 23))
                            {
                                throw new Exception("Maximum expected frame size exceeded.");
                            }

                            // The next pass allocates buffers of exactly the reported size, while
                            // this pass's buffers are still freed at the end of the loop body.
                            length = actualNumPeaks;
                        }
                        else
                        {
                            // Sized to length, the buffer size of this pass, which is either the
                            // count reported by the previous pass or the initial 1.
                            outputIndexes = new double[length];
                            outputIntensities = new float[length];
                            outputMzs = new double[length];
                            //copy unmanaged content into managed arrays for easy access. Callee is responsible for the memory he allocates.
                            Marshal.Copy(nativeIntensityArray, outputIntensities, 0, length);
                            Marshal.Copy(nativeIndexArray, outputIndexes, 0, length);

                            // Reads the index buffer filled during this same pass, so it must run
                            // before the buffers are freed below.
                            tsf_index_to_mz(_handle, scanNumber, nativeIndexArray, nativeMzArray, length);
                            Marshal.Copy(nativeMzArray, outputMzs, 0, length);

                            findingLength = false;
                        }
                        // Every pass frees its three buffers, whether it grows the length or
                        // finishes.
                        Marshal.FreeHGlobal(nativeIndexArray);
                        Marshal.FreeHGlobal(nativeIntensityArray);
                        Marshal.FreeHGlobal(nativeMzArray);
                    }
                });
            }
            finally 
            {
                _semaphoreSlim.Release();
            }
            
                    // Checked again outside the task, so an empty frame returns empty arrays and a
                    // null noise model instead of reading the one-element placeholders.
                    if (frame.PeakCount == 0)
            {
                return new CentroidSpectrum(Array.Empty<double>(), Array.Empty<double>(), Array.Empty<double>(), null);
            }
            // Noise is sampled only at the first and last m/z, both with value 100 and a zero
            // third array; peaks spanning 200.0 to 1800.0 give sample points {200.0, 1800.0}.
            double[] sampledXValues = new double[] { outputMzs[0], outputMzs[outputMzs.Length - 1] };
            var sampledNoise = new SampledNoise(sampledXValues, new double[] { 100, 100 }, new double[2]);

            
            // Intensities widen from float to double, and the third array holds zeros of the same
            // length as the m/z values.
            return new CentroidSpectrum(outputMzs, Array.ConvertAll(outputIntensities, x => (double)x), new double[outputMzs.Length], sampledNoise);
        }

        /// <summary>
        /// Awaits the scan info first and then the peaks, pairing both for the same frame.
        /// </summary>
        public async Task<CentroidScanInfo> GetCentroidScanInfo(int scanNumber, CancellationToken cancellationToken = default)
        {
            var scanInfo = await ((IInstrumentDataFileReader)this).GetScanInfo(scanNumber, cancellationToken);
            var centroidedData = await GetCentroidScanData(scanNumber, cancellationToken);
            return new CentroidScanInfo(centroidedData, scanInfo);
        }

        Task<double> IInstrumentDataFileReader.GetIsolationWindowWidth(int scanNumber)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The reader offers only centroid data, so this method and GetProfileScanInfo throw
        /// NoProfileSpectrumException for any scan number.
        /// </summary>
        public Task<IProfileSpectrum> GetProfileScanData(int scanNumber, CancellationToken cancellationToken = default)
        {
            throw new NoProfileSpectrumException(scanNumber);
        }

        public Task<ProfileScanInfo> GetProfileScanInfo(int scanNumber, CancellationToken cancellationToken = default)
        {
            throw new NoProfileSpectrumException(scanNumber);
        }

        /// <summary>
        /// MS1 frames are described from the cached row alone, with MsMsType 0 giving level 1 and
        /// any other value level 2; level 2 frames also get precursors read from SQLite on a worker
        /// thread.
        /// </summary>
        public async Task<IScanInfo> GetScanInfo(int scanNumber, CancellationToken cancellationToken = default)
        {
            var frame = _tsfFrames.Where(x => x.Id == scanNumber).First();
            int level;
            //if frame is ms1 frame
            if (frame.MsMsType == 0)
            {
                level = 1;
            }
            else
            {
                level = 2;
            }
            // Fields not read from the frame row are set to constants.
            var scanInfo = new ScanInfo(scanNumber, frame.RetentionTime)
            {
                DetectionType = DetectionType.Unknown,
                PeakDataType = PeakDataType.Centroid,
                Level = level,
                Resolution = 0,
                ScanMode = ScanMode.Full,
                CompensationVoltage = 1,
                SourceFragmentationEnergy = 1
            };
            if (scanInfo.Level != 1)
            {
                scanInfo.Precursors = await Task.Run(() => GetScanPrecursors(frame.Id), cancellationToken);
            }

            return scanInfo;

        }

        /// <summary>
        /// Opens a new connection per call and takes the first row whose Frame equals frameId from
        /// the table chosen by TsfScanMode; no matching row throws from First. The trigger mass
        /// serves as both target and monoisotopic m/z, and the width is split evenly, so a width of
        /// 2.0 gives offsets of 1.0 below and 1.0 above.
        /// </summary>
        private ICollection<IScanPrecursor> GetScanPrecursors(int frameId)
        {
            var scanPrecursor = new ScanPrecursor("CID");
            FrameMsMsInfo precursor;
            string frameTableName = "FrameMsMsInfo";
            switch (TsfScanMode)
            {
                case 1:
                    frameTableName = "FrameMsMsInfo";
                    break;
                case 8:
                    frameTableName = "PasefFrameMsMsInfo";
                    break;
                case 9:
                    frameTableName = "DiaFrameMsMsInfo";
                    break;
            }
            using (var conn = new SQLiteConnection(FilePath, true))
            {
                // Only the table name is interpolated, and it comes from the fixed names above;
                // frameId is bound as a query parameter.
                string Query = $"Select * From {frameTableName} where Frame = ? ;";
                precursor = conn.Query<FrameMsMsInfo>(Query, frameId).First();
            }

            scanPrecursor.TargetMz = precursor.TriggerMass;
            scanPrecursor.MonoisotopicMz = precursor.TriggerMass;
            scanPrecursor.Charge = precursor.PrecursorCharge;
            scanPrecursor.IsolationWindowLowerOffset = precursor.IsolationWidth / 2;
            scanPrecursor.IsolationWindowUpperOffset = precursor.IsolationWidth / 2;

            return new List<IScanPrecursor>() { scanPrecursor };
        }


        /// <summary>
        /// Both chromatograms use the per-frame summed and maximum intensities cached from the
        /// Frames table rather than reading any spectra.
        /// </summary>
        public async Task<ITimeScanIntensityData> GetTotalIonChromatogram(IScanFilterRules? scanFilter = null, CancellationToken cancellationToken = default)
        {
            return await GetChromatogram(ChromatogramTraceType.TIC);
        }
        public async Task<ITimeScanIntensityData> GetBasePeakChromatogram(IScanFilterRules? scanFilter = null, CancellationToken cancellationToken = default)
        {
            return await GetChromatogram(ChromatogramTraceType.BasePeak);
        }

        private async Task<ITimeScanIntensityData> GetChromatogram(ChromatogramTraceType traceType, Tolerance? massTolerance = null)
        {
            return await GetChromatograms(traceType, _firstScanNumber, _lastScanNumber, massTolerance);
        }

        /// <summary>
        /// Walks every cached frame in load order and keeps only MS1 frames, with lastScanNumber
        /// setting the lists' initial capacity. Example: frames 1 (MS1), 2 (MS2) and 3 (MS1) give
        /// scans {1, 3} with their times and intensities.
        /// </summary>
        private async Task<ITimeScanIntensityData> GetChromatograms(ChromatogramTraceType traceType, int firstScanNumber, int lastScanNumber, Tolerance? massTolerance = null)
        {
            return await Task.Run(() =>
                            {
                                List<double> time = new List<double>(lastScanNumber);
                                List<int> scan = new List<int>(lastScanNumber);
                                List<double> intensity = new List<double>(lastScanNumber);

                                foreach (var tsfFrame in _tsfFrames)
                                {
                                    if (tsfFrame.MsMsType == 0)//ms1
                                    {
                                        
                                        time.Add(tsfFrame.RetentionTime);

                                        scan.Add(tsfFrame.Id);
                                        // An unsupported trace type throws inside the task, so it
                                        // surfaces when the result is awaited.
                                        double val = traceType switch
                                        {
                                            ChromatogramTraceType.TIC => tsfFrame.SummedIntensities,
                                            ChromatogramTraceType.BasePeak => tsfFrame.MaxIntensity,
                                            _ => throw new NotSupportedException()
                                        };
                                        intensity.Add(val);
                                    }
                                }

                                return new TimeScanIntensityData(time.ToArray(), scan.ToArray(), intensity.ToArray(), traceType);
                            });
        }


        public Task<DateTime?> GetDateAcquired(CancellationToken token = default)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Steps through every integer from FirstScanNumber to LastScanNumber, checking
        /// cancellation before each one and yielding only the scan infos that pass the filter, or
        /// all of them when no filter is given.
        /// </summary>
        public async IAsyncEnumerable<IScanInfo> GetScanInfos(IScanFilterRules? scanFilter = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            for (int currentScanNumber = FirstScanNumber; currentScanNumber <= LastScanNumber; currentScanNumber++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var scanInfo = await GetScanInfo(currentScanNumber);

                if (scanFilter == null || scanFilter.PassesFilter(scanInfo))
                    yield return scanInfo;
            }
        }

        /// <summary>
        /// This method and the ones below pass this reader to InstrumentDataFileReaderUtility as
        /// its data source.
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
        /// Every averaging overload passes along the averager given to the constructor, which is
        /// null when none was supplied.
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

    }
}
