/*
 * Reads a Thermo raw file through the CommonCore library and serves it through the TopDown
 * instrument reader interface: scan metadata, single centroid or profile spectra, averaged
 * spectra, chromatograms and Thermo-only extras such as raw data segments, calibration values and
 * instrument methods. Construction opens the file, rejects files without mass spectral data,
 * selects the MS data and caches the first and last scan numbers; those bounds drive the
 * chromatogram and detection loops, and RefreshViewOfFile moves only the upper one. Per-scan
 * values come from three sources: the scan filter, the trailer log (matched by label prefix in
 * FindInLog) and the advanced packet. Several interface methods hand this reader back to
 * InstrumentDataFileReaderUtility, and averaging goes either to the injected IAverager or to the
 * nested RawAverager. Blocking library calls are mostly wrapped in Task.Run.
 */
using TopDown.MassSpectrometry;
using TopDown.SpectralProcessing;
using TopDown.Tools;
using ThermoFisher.CommonCore.Data;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Data.FilterEnums;
using ThermoFisher.CommonCore.Data.Interfaces;
using ThermoFisher.CommonCore.RawFileReader;
using ThermoFisher.CommonCore.BackgroundSubtraction;
using Range = TopDown.Range;
using InstrumentDataType = TopDown.InstrumentData.InstrumentDataType;

namespace TopDown.Thermo
{
    public partial class RawFileReader : IInstrumentDataFileReaderExtended
    {
        /// <summary>
        /// Value holder filled only by GetTransientSubsection. It carries a float read from a fixed
        /// offset in the segment, plus the bytes that follow the segment's 32-byte lead-in.
        /// </summary>
        public class TransientData
        {
            public TransientData(float transientTimeMs, byte[] data)
            {
                TransientTimeMs = transientTimeMs;
                Data = data;
            }

            public float TransientTimeMs { get; set; }

            public byte[] Data { get; set; }
        }

        /// <summary>
        /// Order is importnat here
        /// </summary>
        private static string[] _resolutionLogLabels = new string[] { "Orbitrap Resolution:", "FT Resolution:" };
        /// <summary>
        /// The single open CommonCore handle. Every data method reads through it, so it must stay
        /// open until Dispose; after Close or Dispose, any call that uses it will act on a disposed
        /// object.
        /// </summary>
        private IRawDataExtended _rawFile;
        private string _filePath;
        /// <summary>
        /// Set once in HandleRawFileOpened and never changed afterwards, unlike _lastScanNumber.
        /// </summary>
        private int _firstScanNumber;
        /// <summary>
        /// Upper scan bound used by DetectInstrumentDataMethod, IsPostXtractRaw and the whole-file
        /// chromatogram overloads; RefreshViewOfFile re-reads it while a file is still growing.
        /// </summary>
        private int _lastScanNumber;
        /// <summary>
        /// Source fragmentation energies above this value mark a file as NozzleSkimmer in
        /// DetectInstrumentDataMethod.
        /// </summary>
        private const double NozzleSkimmerFragmentationEnergyThreshhold = 50;

        /// <summary>
        /// Opens the file by path. Passing an averagerOverride routes every
        /// AverageProfile/AverageCentroid call through InstrumentDataFileReaderUtility instead of
        /// the built-in Thermo averaging.
        /// </summary>
        public RawFileReader(string filePath, IAverager averagerOverride = null)
        {
            _filePath = filePath;
            _rawFile = RawFileReaderAdapter.FileFactory(filePath);
            // Must run right after the handle is created: it throws for files without MS data and
            // fills the scan bounds that most other members depend on.
            HandleRawFileOpened(filePath); 
            this.Averager = averagerOverride;
        }

        /// <summary>
        /// Wraps an already opened handle; Averager is not set here, so it stays null and averaging
        /// always uses RawAverager.
        /// </summary>
        internal RawFileReader(IRawDataExtended rawDataPlus)
        {
            _filePath = rawDataPlus.FileName;
            _rawFile = rawDataPlus;
            HandleRawFileOpened(rawDataPlus.FileName);
        }

        public virtual int FirstScanNumber
        {
            get
            {
                return _firstScanNumber;
            }
        }

        public virtual int LastScanNumber
        {
            get
            {
                return _lastScanNumber;
            }
        }

        public string FilePath
        {
            get
            {
                return _filePath;
            }
        }

        /// <summary>
        /// Comes straight from the file's creation date, so an async wrapper that returns it
        /// synchronously is enough.
        /// </summary>
        public DateTime? DateAcquired { get { return _rawFile.CreationDate; } }

        public virtual bool InAcquisition
        {
            get { return _rawFile.InAcquisition; }
        }

        /// <summary>
        /// Optional averaging strategy; null means RawAverager is built over _rawFile on every
        /// average call.
        /// </summary>
        private IAverager Averager { get; set; }

        public Task<DateTime?> GetDateAcquired(CancellationToken token = default(CancellationToken))
        {
            return Task.FromResult(DateAcquired);
        }

        /// <summary>
        /// Close only disposes when the handle reports IsOpen; the null-conditional call then
        /// covers a handle that was never assigned.
        /// </summary>
        public virtual void Dispose()
        {
            Close();
            _rawFile?.Dispose();
        }

        /// <summary>
        /// Runs the precondition check, selects the mass spectrometer data, and only then reads the
        /// run header. Without that selection the run header would not describe the MS scans.
        /// </summary>
        private void HandleRawFileOpened(string filePath)
        {
            if (!_rawFile.HasMsData)
            {
                // Thrown from inside the constructor, so no reader object is returned for such a
                // file.
                throw new TopDownException(_filePath + " does not contain mass spectral data");
            }
            _rawFile.SelectMsData();

            _filePath = filePath;
            // Scan numbers are inclusive: a run with FirstSpectrum 1 and LastSpectrum 4 yields
            // loops over scans 1 through 4.
            _firstScanNumber = _rawFile.RunHeaderEx.FirstSpectrum;
            _lastScanNumber = _rawFile.RunHeaderEx.LastSpectrum;
        }

        public void Close()
        {
            if (_rawFile != null && _rawFile.IsOpen)
            {
                _rawFile.Dispose();
            }
        }

        /// <summary>
        /// Removes data from memory and reloads the data from the file.
        /// This is useful if you know a file is changing and you
        /// want to get more recent scans in a file you have opened.
        /// </summary>
        public virtual void RefreshViewOfFile()
        {
            // Reloads the library's view of the file; only the last scan number is re-read, so
            // newly written scans become reachable while the first scan stays as cached.
            _rawFile.RefreshViewOfFile();
            _lastScanNumber = _rawFile.RunHeaderEx.LastSpectrum;
        }

        public async Task<IScanInfo> GetScanInfo(int scanNumber, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Passing the token to Task.Run only prevents the work from starting once cancellation
            // is requested; a filter lookup already running is not interrupted.
            var scanFilter = await Task.Run(() => _rawFile.GetFilterForScanNumber(scanNumber), cancellationToken);

            // A filter with no mass ranges would leave StartMz and EndMz at their sentinel values,
            // so it is rejected up front.
            if (scanFilter.MassRangeCount < 1)
            {
                throw new InvalidOperationException("Can't find m/z range for scan.");
            }

            var mzRanges = new List<Range>();

            // The sentinels start inverted so the first range always replaces them. Example:
            // ranges 200–800 and 700–2000 give StartMz 200 and EndMz 2000, while MzRanges keeps
            // both pieces.
            double maxMz = double.MinValue;
            double minMz = double.MaxValue;

            for (int i = 0; i < scanFilter.MassRangeCount; i++)
            {
                var rangeMs = scanFilter.GetMassRange(i);

                mzRanges.Add(new Range(rangeMs.Low, rangeMs.High));

                if (rangeMs.Low < minMz) minMz = rangeMs.Low;
                if (rangeMs.High > maxMz) maxMz = rangeMs.High;
            }

            // Only the first source fragmentation entry is used; scans with no entries get null
            // rather than zero.
            double? fragmentationEnergy = null;
            if (scanFilter.SourceFragmentationInfoCount > 0)
            {
                fragmentationEnergy = scanFilter.GetSourceFragmentationInfo(0);
            }

            // Level is the numeric value of the MS order enum. Any scan data type other than
            // Centroid is reported as Profile.
            var info = new ScanInfo(scanNumber, _rawFile.RetentionTimeFromScanNumber(scanNumber))
            {
                Level = (int)scanFilter.MSOrder,
                DetectionType = GetDetectionTypeEnum(scanFilter.MassAnalyzer),
                StartMz = minMz,
                EndMz = maxMz,
                ScanMode = GetScanMode(scanFilter.ScanMode),
                PeakDataType = scanFilter.ScanData == ScanDataType.Centroid ? PeakDataType.Centroid : PeakDataType.Profile,
                SourceFragmentationEnergy = fragmentationEnergy,
                MzRanges = mzRanges,
                IsNegativeMode = scanFilter.Polarity == PolarityType.Negative,
            };

            LogEntry logData = null;
            // Scans without trailer data make the library throw ArgumentOutOfRangeException; it is
            // swallowed so the scan keeps its basic info with no resolution, voltage or charge
            // data.
            try
            {
                logData = _rawFile.GetTrailerExtraInformation(scanNumber);
            }
            catch (ArgumentOutOfRangeException) { }

            if (logData != null)
            {
                // FindInLog returns 0 when neither label is present, so the positive check leaves
                // Resolution at its default in that case.
                double resolution = FindInLog<double>(logData, _resolutionLogLabels);
                if (resolution > 0)
                {
                    info.Resolution = resolution;
                }

                // Set without a guard, so a scan with no "FAIMS CV:" row reports a compensation
                // voltage of 0.
                info.CompensationVoltage = FindInLog<double>(logData, "FAIMS CV:");
            }

            // Populate precursor info(s)
            if (info.Level != 1)
            {
                // Precursors are only built for MSn scans. logData may be null here, in which case
                // charge and monoisotopic m/z are not filled.
                var scanPrecursors = await Task.Run(() => GetScanPrecursors(scanFilter, logData), cancellationToken);
                info.Precursors = scanPrecursors;
            }

            return info;
        }

        public IAsyncEnumerable<IScanInfo> GetScanInfos(IScanFilterRules scanFilter = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return InstrumentDataFileReaderUtility.GetScanInfos(this, scanFilter, cancellationToken);
        }

        public Task<ICollection<IScanFilterRules>> GetScanFilters(ITolerance precursorTolerance = null, ITolerance otherTolerances = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return InstrumentDataFileReaderUtility.GetScanFilters(this, precursorTolerance, otherTolerances, cancellationToken);
        }

        public IAsyncEnumerable<CentroidScanInfo> GetCentroidScans(IScanFilterRules scanFilter = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return InstrumentDataFileReaderUtility.GetCentroidScans(this, scanFilter, cancellationToken);
        }

        public IAsyncEnumerable<ProfileScanInfo> GetProfileScans(IScanFilterRules scanFilter = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return InstrumentDataFileReaderUtility.GetProfileScans(this, scanFilter, cancellationToken);
        }

        public async Task<IProfileSpectrum> GetProfileScanData(int scanNumber, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The scan and the advanced packet are read one after the other. The packet supplies
            // the noise table, while the segmented scan supplies the profile points.
            var scan = await Task.Run(() => Scan.FromFile(_rawFile, scanNumber), cancellationToken);
            var advPacket = await Task.Run(() => _rawFile.GetAdvancedPacketData(scanNumber), cancellationToken);

            // Ensure we actually have a profile data
            if (scan != null)
            {
                // Raw profile data should automatically be converted for us
                return new RawProfileData(scan.SegmentedScan, scan.ScanStatistics, advPacket.NoiseData);
            }
            else
            {
                // Scan.FromFile returning null is the only case reported as a missing profile
                // spectrum.
                throw new NoProfileSpectrumException(scanNumber);
            }
        }

        public async Task<ICentroidSpectrum> GetCentroidScanData(int scanNumber, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Scan statistics and the advanced packet are fetched separately: statistics feed the
            // header values and the packet feeds both peaks and noise.
            var stats = await Task.Run(() => _rawFile.GetScanStatsForScanNumber(scanNumber), cancellationToken);
            var advPacket = await Task.Run(() => _rawFile.GetAdvancedPacketData(scanNumber), cancellationToken);

            // Ensure we actually have centroid data
            if (advPacket?.CentroidData?.Masses == null
                || advPacket?.CentroidData?.Intensities == null
                || advPacket?.CentroidData?.Baselines == null
                || advPacket?.CentroidData?.Resolutions == null)
            {
                // All four parallel centroid arrays are required; a scan missing any one of them,
                // or with no packet at all, is reported as having no centroid spectrum.
                throw new NoCentroidSpectrumException(scanNumber);
            }

            if (stats != null)
            {
                // The centroid arrays are only checked for presence here, not for equal length.
                return new RawCentroidData(advPacket.CentroidData, stats, advPacket.NoiseData);
            }
            else
            {
                // Reached when the packet had centroid arrays but no scan statistics came back.
                throw new TopDownException("Could not access Label Data");
            }
        }

        public Task<ProfileScanInfo> GetProfileScanInfo(int scanNumber, CancellationToken cancellationToken = default(CancellationToken))
        {
            return InstrumentDataFileReaderUtility.GetProfileScanInfo(this, scanNumber, cancellationToken);
        }

        public Task<CentroidScanInfo> GetCentroidScanInfo(int scanNumber, CancellationToken cancellationToken = default(CancellationToken))
        {
            return InstrumentDataFileReaderUtility.GetCentroidScanInfo(this, scanNumber, cancellationToken);
        }

        /// <summary>
        /// Looks for extra information in the log DB for the scan.
        /// Note: HTMS data has all sorts of good information in the log
        /// but LTQ_FT data only supports a limited number of key values
        /// (e.g., "Monoisotopic M/Z:") within the log
        /// </summary>
        /// <param name="label">The label for the row of extra information</param>
        /// <returns>value on success, or T default(T) on failure</returns>
        public async Task<T> FindInLog<T>(int scanNumber, string label) where T : struct
        {
            // This public overload does not catch the library's exception for scans without
            // trailer data, unlike GetScanInfo, so such a scan makes the task fault.
            var logData = await Task.Run(() => _rawFile.GetTrailerExtraInformation(scanNumber));
            return FindInLog<T>(logData, label);
        }

        private T FindInLog<T>(LogEntry logData, string label) where T : struct
        {
            // Wraps a single label in an array so that all lookups share the same prefix-matching
            // loop.
            return FindInLog<T>(logData, new string[] { label });
        }

        /// <summary>
        /// Note that some labels start with a space - why this is needed is not clear
        /// </summary>
        private T FindInLog<T>(LogEntry logData, IEnumerable<string> possibleLabels) where T : struct
        {
            // A null log, as left by GetScanInfo for scans without trailer data, behaves like a
            // missing label.
            if (logData == null)
            {
                return default(T);
            }

            // Rows are scanned in log order and the first row whose label starts with any
            // candidate wins. With several candidates, the row order in the log decides which
            // value is used, not the order of the candidates.
            for (int i = 0; i < logData.Length; i++)
            {
                if (possibleLabels.Any(x => logData.Labels[i].StartsWith(x)))
                {
                    // Labels and Values are parallel arrays indexed by row; the raw string is
                    // handed to Utility.GetSafe for conversion to T.
                    return Utility.GetSafe<T>(logData.Values[i]);
                }
            }
            return default(T);
        }

        private ICollection<IScanPrecursor> GetScanPrecursors(IScanFilter scanFilter, LogEntry logData)
        {
            // Populate precursor info(s)
            var precursors = new List<IScanPrecursor>();
            // Declared outside the loop so that later reactions can merge their fragmentation
            // method and energies into the most recently created precursor.
            ScanPrecursor precursor = null;
            // Walks one reaction per MassCount entry, in filter order. The type of each reaction
            // decides whether it starts a new precursor or updates the current one.
            for (int preIndex = 0; preIndex < scanFilter.MassCount; preIndex++)
            {
                var reaction = scanFilter.GetReaction(preIndex);
                var fragMethod = GetFragmentationMethod(reaction);

                // Puts is usually 3 - 6 reactions in the list...the last multipleActivation one is the real precursor
                if (!reaction.MultipleActivation && !precursors.Any(x => x.TargetMz == reaction.PrecursorMass))
                {
                    // A new precursor needs both a reaction without multiple activation and a
                    // target m/z not seen yet. The isolation width is split evenly: a width of 3.0
                    // gives offsets of 1.5 below and 1.5 above TargetMz.
                    precursor = new ScanPrecursor(fragMethod)
                    {
                        TargetMz = reaction.PrecursorMass,
                        IsolationWindowLowerOffset = reaction.IsolationWidth / 2.0,
                        IsolationWindowUpperOffset = reaction.IsolationWidth / 2.0
                    };

                    // The trailer log belongs to the whole scan, so every precursor created for
                    // the same scan receives the same charge and monoisotopic m/z.
                    if(logData != null )
                    {
                        precursor.Charge = FindInLog<int>(logData, "Charge State:");
                        precursor.MonoisotopicMz = FindInLog<double>(logData, "Monoisotopic M/Z:");
                    }

                    // A repeated m/z without multiple activation falls to the else branch and
                    // updates the latest precursor rather than creating a duplicate.
                    precursors.Add(precursor);
                }
                else
                {
                    // Handle multiplexed ion injections, thermo doesn't seem to have a convenient way to express
                    // these, because there can be multiple multi-fragmentation methods. Since so specific to Thermo,
                    // could just leave it here instead of MassSpectrometryImpl as generic functionality.
                    if(precursor != null)
                    {
                        // The pairing checks the method stored on the current precursor against
                        // this reaction's method in either order. An HCD precursor followed by an
                        // ETD reaction, or ETD then HCD, both end up as EThcD.
                        if( (precursor.FragmentationMethodId == "HCD" && fragMethod == "ETD")
                            || (precursor.FragmentationMethodId == "ETD" && fragMethod == "HCD"))
                        {
                            // Once renamed, the precursor no longer matches "HCD" or "ETD", so
                            // further reactions do not rename it again.
                            precursor.FragmentationMethodId = "EThcD";
                        }
                        else if ((precursor.FragmentationMethodId == "CID" && fragMethod == "ETD")
                            || (precursor.FragmentationMethodId == "ETD" && fragMethod == "CID"))
                        {
                            // Same either-order rule for CID with ETD; any other combination keeps
                            // the first method's label.
                            precursor.FragmentationMethodId = "ETciD";
                        }
                    }
                }

                // The energy rules use this reaction's own method, not the possibly merged label.
                // For a merged precursor, each reaction can therefore set a different field.
                if(precursor != null )
                {
                    // The library reports a single CollisionEnergy value per reaction; for methods
                    // that FragmentationMethod classes as reaction-based, that value is stored as
                    // ReactionTime.
                    if (FragmentationMethod.IsReactionBasedFragmentation(fragMethod))
                    {
                        precursor.ReactionTime = reaction.CollisionEnergy;
                    }

                    if (FragmentationMethod.IsCollisionBasedFragmentation(fragMethod))
                    {
                        precursor.CollisionEnergy = reaction.CollisionEnergy;
                    }

                    // Proton transfer also maps the energy value to ReactionTime, so a later
                    // matching reaction overwrites any time set earlier.
                    if (FragmentationMethod.IsProtonTransferReaction(fragMethod))
                    {
                        precursor.ReactionTime = reaction.CollisionEnergy;
                    }
                }
            }

            return precursors;
        }

        public async Task<double> GetIsolationWindowWidth(int scanNumber)
        {
            // Runs the filter and trailer lookups off the calling thread; trailer lookup failures
            // propagate as a faulted task.
            return await Task.Run(() => GetIsolationWindowWidthAux(scanNumber));
        }

        private double GetIsolationWindowWidthAux(int scanNumber)
        {
            var scanFilter = _rawFile.GetFilterForScanNumber(scanNumber);
            var logData = _rawFile.GetTrailerExtraInformation(scanNumber);
            // The MS order of the scan picks the label, so an MS2 scan looks for a row starting
            // with "MS2 Isolation Width".
            return GetIsolationWindowWidth(logData, (int)scanFilter.MSOrder);
        }

        private double GetIsolationWindowWidth(LogEntry logData, int level)
        {
            // Returns 0 when the log has no matching row, the same value FindInLog gives for a
            // null log.
            return FindInLog<double>(logData, $"MS{level} Isolation Width");
        }

        private string GetFragmentationMethod(IReaction reaction)
        {
            // Turns the library activation type into the string identifiers compared in
            // GetScanPrecursors and checked by FragmentationMethod.
            switch (reaction.ActivationType)
            {
                case ActivationType.CollisionInducedDissociation:
                    return "CID";
                case ActivationType.ElectronTransferDissociation:
                    return "ETD";
                case ActivationType.ElectronCaptureDissociation:
                    return "ECD";
                case ActivationType.HigherEnergyCollisionalDissociation:
                    return "HCD";
                case ActivationType.UltraVioletPhotoDissociation:
                    return "UVPD";
                case ActivationType.ProtonTransferReaction:
                    return "PTR";
                // Any activation type not listed is reported as CID, so unknown types still get a
                // method and are treated like CID by the energy rules.
                default:
                    return "CID";
            }
        }

        private DetectionType GetDetectionTypeEnum(MassAnalyzerType massAnalyzerType)
        {
            switch (massAnalyzerType)
            {
                case MassAnalyzerType.MassAnalyzerFTMS:
                    return DetectionType.FourierTransform;
                case MassAnalyzerType.MassAnalyzerTOFMS:
                    return DetectionType.TimeOfFlight;
                case MassAnalyzerType.MassAnalyzerITMS:
                    return DetectionType.IonTrap;
                case MassAnalyzerType.MassAnalyzerASTMS:
                    return DetectionType.Astral;
                // Analyzer types not listed become Unknown rather than throwing, so scan info can
                // still be built for them.
                default:
                    return DetectionType.Unknown;
            }
        }

        private ScanMode GetScanMode(ScanModeType scanModeType)
        {
            switch (scanModeType)
            {
                case ScanModeType.Full:
                    return ScanMode.Full;
                case ScanModeType.SIM:
                    return ScanMode.SIM;
                case ScanModeType.SRM:
                    return ScanMode.SRM;
                // Scan modes other than Full, SIM and SRM map to Unknown.
                default:
                    return ScanMode.Unknown;
            }
        }

        public int GetScanNumber(double retentionTime)
        {
            // Returns whatever scan the library picks for that retention time. The retention-time
            // average overloads use it for both ends of their range.
            return _rawFile.ScanNumberFromRetentionTime(retentionTime);
        }

        #region Thermo Specific Functions

        public byte[] GetCdmsSubsection(int scanNumber)
        {
            // Basically, the 4 byte label index no longer exists. 
            // For now, we will expect users to deal with it...

            var advancedData = _rawFile.GetExtendedScanData(scanNumber);
            // Only the first segment that passes the checks below is returned, and null means none
            // passed.
            if (advancedData.DataSegments.Count > 0)
            {
                // A segment qualifies when its header equals the fixed value and its first four
                // bytes, read as a little-endian-or-native int, equal 2. The length check keeps
                // that read within the array.
                foreach (var segment in advancedData.DataSegments)
                {
                    // If it has this flag and it will be 2 then its a profile/centroid scan
                    // It could be a label scan (this is what I've saw most recently)
                    // It could be a peak flags scan (add 4 bytes to skip the label index in this case)
                    if (segment.Header == 524288 && segment.Bytes.Length >= 4 && BitConverter.ToInt32(segment.Bytes, 0) == 2)
                    {
                        // The four leading bytes that were checked are dropped; a 100-byte segment
                        // yields a 96-byte array.
                        byte[] bytes = new byte[segment.Bytes.Length - 4];
                        Array.Copy(segment.Bytes, 4, bytes, 0, bytes.Length);
                        return bytes;
                    }
                }
            }

            // Callers must handle null, which means the scan has no segment matching the header
            // and leading value.
            return null;
        }

        public RawFileReader.TransientData GetTransientSubsection(int scanNumber)
        {
            // Same segment walk as GetCdmsSubsection, but with a different header value and a
            // required leading int of 0.
            var advancedData = _rawFile.GetExtendedScanData(scanNumber);
            if (advancedData.DataSegments.Count > 0)
            {
                foreach (var segment in advancedData.DataSegments)
                {
                    if (segment.Header == 1024 && segment.Bytes.Length >= 4 && BitConverter.ToInt32(segment.Bytes, 0) == 0)
                    {
                        // The float comes from bytes 20 to 23 of the segment. The returned data
                        // starts at byte 32, so a 1056-byte segment gives 1024 data bytes.
                        float transientTime = BitConverter.ToSingle(segment.Bytes, 20);
                        byte[] bytes = new byte[segment.Bytes.Length - 32];
                        Array.Copy(segment.Bytes, 32, bytes, 0, bytes.Length);

                        return new TransientData(transientTime, bytes);
                    }
                }
            }
            // Null when no segment of the scan matches, as for GetCdmsSubsection.
            return null;
        }

        public InstrumentDataType DetectInstrumentDataMethod()
        {
            // Walks the scans in order and stops at the first decisive one, so a long MS1-only
            // file reads every filter before returning PrecursorOnly.
            for (int i = _firstScanNumber; i <= _lastScanNumber; i++)
            {
                // One filter lookup per scan, from the first scan up to the cached last scan.
                var scanFilter = _rawFile.GetFilterForScanNumber(i);

                // The first scan that is not an MS1 scan decides the data type
                if (scanFilter.MSOrder != MSOrderType.Ms)
                {
                    // The MS order is checked before the fragmentation energy, so a non-MS1 scan
                    // reports DataDependant even when its source energy is above the threshold.
                    return InstrumentDataType.DataDependant;
                }

                // This should indicate the new experimental Uvpd1 machine...and by corollary all
                // non-FT machines do not support 25 keV (at least none currently existing).
                if (scanFilter.SourceFragmentationInfoCount > 0 && scanFilter.GetSourceFragmentationInfo(0) > NozzleSkimmerFragmentationEnergyThreshhold)
                {
                    // Only the first source fragmentation entry is compared, and only on MS1 scans
                    // reached before any MSn scan. An MS1 scan at 60 returns NozzleSkimmer; one at
                    // exactly 50 does not.
                    return InstrumentDataType.NozzleSkimmer;
                }
            }

            // Reached only when every scan is MS1 and none exceeds the threshold; a file whose
            // last scan number is below its first also lands here.
            return InstrumentDataType.PrecursorOnly;
        }

        public SampleInformation GetSampleInformation()
        {
            // Wraps the library's sample information object in the TopDown type.
            return new SampleInformation(_rawFile.SampleInformation);
        }

        /// <summary>
        /// Both conditions must hold: exactly scans 1 to 4, and scan 2 at a retention time within
        /// 0.001 of 2. A file with scan 2 at 2.0005 returns true; at 2.01 it returns false.
        /// </summary>
        public bool IsPostXtractRaw()
        {
            // A full XtractRaw has 4 things: MS1a, MS1b, MS1a and Delay Cache
            if (_firstScanNumber == 1 && _lastScanNumber == 4)
            {
                var delay = _rawFile.RetentionTimeFromScanNumber(2);
                if (Math.Abs(delay - 2) < 0.001)
                {
                    return true;
                }
            }

            return false;
        }

        public async Task<byte[]> GetDebugSection(int scanNumber)
        {
            // Returns the library's additional scan data unchanged, with no parsing.
            return await Task.Run(() => _rawFile.GetAdditionalScanData(scanNumber));
        }

        public async Task<(double Intercept, double Slope)> GetCalibrationCoeffients(int scanNumber)
        {
            // Reads the scan event and picks two of its mass calibrator values based on how many
            // there are.
            var headerInfo = await Task.Run(() => _rawFile.GetScanEventForScanNumber(scanNumber));

            // Right now just expose calibration values (so users can calibrate themselves)
            if (headerInfo.MassCalibratorCount == 0)
            {
                // No calibrators gives (0, 0) instead of an error, so callers cannot tell this
                // case from real zero coefficients.
                return (0, 0);
            }
            else if (headerInfo.MassCalibratorCount == 4)
            {
                // With four calibrators the last two are returned as intercept and slope; with
                // five or seven, entries 3 and 4 are returned instead.
                return (headerInfo.GetMassCalibrator(2), headerInfo.GetMassCalibrator(3));
            }
            else if (headerInfo.MassCalibratorCount == 5 || headerInfo.MassCalibratorCount == 7)
            {
                return (headerInfo.GetMassCalibrator(3), headerInfo.GetMassCalibrator(4));
            }
            else
            {
                // Any other count, such as 6, is rejected rather than guessed.
                throw new TopDownException("Unknown number of coeffients for m/z conversion.");
            }
        }

        public async Task<IProfileSpectrum> AverageProfile(IEnumerable<int> scanIndexes, CancellationToken cancellationToken = default(CancellationToken))
        {
            // With no injected averager, the library averages the scans directly. A new
            // RawAverager is created on every call and the cancellation token is not passed on.
            if (this.Averager == null)
            {
                return await new RawAverager(this._rawFile).AverageProfile(scanIndexes);
            }
            // An injected averager goes through the shared utility, which reads the scans back
            // through this reader.
            return await InstrumentDataFileReaderUtility.AverageProfile(this, this.Averager, scanIndexes);
        }

        public async Task<ICentroidSpectrum> AverageCentroid(IEnumerable<int> scanIndexes, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (this.Averager == null)
            {
                return await new RawAverager(this._rawFile).AverageCentroid(scanIndexes);
            }
            return await InstrumentDataFileReaderUtility.AverageCentroid(this, this.Averager, scanIndexes);
        }

        /// <summary>
        /// Averages all of the profile spectra if the scan filter matches the criteria
        /// </summary>
        /// <param name="scanFilter"></param>
        /// <returns></returns>
        public async Task<IProfileSpectrum> AverageProfile(IScanFilterRules scanFilter, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The filter is applied first and every matching scan is collected before averaging.
            // An empty match passes an empty scan list to the averager.
            var scanInfos = await GetScanInfos(scanFilter).ToListAsync();
            // Only the scan numbers of the matched infos are forwarded, which calls the
            // scan-number overload and so the Averager choice above.
            return await AverageProfile(scanInfos.Select(s => s.ScanNumber));
        }

        /// <summary>
        /// Averages all of the centroid spectra if the scan filter matches the criteria
        /// </summary>
        /// <param name="scanFilter"></param>
        /// <returns></returns>
        public async Task<ICentroidSpectrum> AverageCentroid(IScanFilterRules scanFilter, CancellationToken cancellationToken = default(CancellationToken))
        {
            var scanInfos = await GetScanInfos(scanFilter).ToListAsync();
            return await AverageCentroid(scanInfos.Select(s => s.ScanNumber));
        }

        public async Task<IProfileSpectrum> AverageProfile(double rtStart, double rtEnd, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Both retention times are mapped to scans, and the range includes both ends: scans 10
            // and 14 become scans 10, 11, 12, 13, 14.
            var scan1 = GetScanNumber(rtStart);
            var scan2 = GetScanNumber(rtEnd);
            // If the end time maps to a scan more than one below the start scan, the count is
            // negative and Enumerable.Range throws ArgumentOutOfRangeException.
            return await AverageProfile(Enumerable.Range(scan1, scan2 - scan1 + 1));
        }

        public async Task<ICentroidSpectrum> AverageCentroid(double rtStart, double rtEnd, CancellationToken cancellationToken = default(CancellationToken))
        {
            var scan1 = GetScanNumber(rtStart);
            var scan2 = GetScanNumber(rtEnd);
            return await AverageCentroid(Enumerable.Range(scan1, scan2 - scan1 + 1));
        }

        public async Task<ITimeScanIntensityData> GetBasePeakChromatogram(IScanFilterRules scanFilter = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var parameters = new ChromatogramParameters(ChromatogramTraceType.BasePeak, scanFilter);
            // Uses GetChromatogram, which covers the whole cached scan range with no mass
            // tolerance.
            return await Task.Run(() => GetChromatogram(parameters));
        }

        public async Task<ITimeScanIntensityData> GetTotalIonChromatogram(IScanFilterRules scanFilter = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var parameters = new ChromatogramParameters(ChromatogramTraceType.TIC, scanFilter);
            return await Task.Run(() => GetChromatogram(parameters));
        }

        public async Task<ITimeScanIntensityData> GetSelectedIonChromatogram(TopDown.SpectralProcessing.Range<double> mzRange, IScanFilterRules scanFilter = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var ranges = new[] { mzRange };
            // A single m/z range traced over the whole file; the range is converted to the library
            // range type in GetThermoMzRanges.
            var parameters = new ChromatogramParameters(ranges, ChromatogramTraceType.MzRange, scanFilter);
            return await Task.Run(() => GetChromatogram(parameters));
        }

        /// <summary>
        /// Gets a chromatogram for the entire file
        /// </summary>
        /// <param name="parameters">Chromatogram parameters</param>
        /// <param name="massTolerance"></param>
        /// <returns></returns>
        public ITimeScanIntensityData GetChromatogram(IChromatogramParameters parameters, Tolerance massTolerance = null)
        {
            // First() both starts the lazy GetChromatograms iterator and takes its single trace,
            // so validation errors appear right here.
            return GetChromatograms(new List<IChromatogramParameters>() { parameters }, _firstScanNumber, _lastScanNumber, massTolerance).First();
        }

        /// <summary>
        /// Gets one or more chromatogram
        /// </summary>
        /// <param name="parameters">Chromatogram parameters</param>
        /// <param name="massTolerance"></param>
        /// <returns></returns>
        public IEnumerable<ITimeScanIntensityData> GetChromatograms(IList<IChromatogramParameters> parameters, Tolerance massTolerance = null)
        {
            // Uses the cached first and last scan numbers, so scans added after the last
            // RefreshViewOfFile are not included.
            return GetChromatograms(parameters, _firstScanNumber, _lastScanNumber, massTolerance);
        }

        /// <summary>
        /// Gets one or more chromatogram
        /// </summary>
        /// <param name="parameters">Chromatogram parameters</param>
        /// <param name="firstScanNumber"></param>
        /// <param name="lastScanNumber"></param>
        /// <param name="massTolerance"></param>
        /// <returns></returns>
        public IEnumerable<ITimeScanIntensityData> GetChromatograms(IList<IChromatogramParameters> parameters, int firstScanNumber, int lastScanNumber, Tolerance massTolerance = null)
        {
            // Get setting
            var settings = parameters.Select(x => GetThermoChromatogramSettings(x)).ToArray();

            // Get data
            IChromatogramData data;
            // A tolerance switches to the library overload that takes mass options; without one,
            // the library's own default matching applies.
            if (massTolerance != null)
            {
                var massOptions = GetThermoMassOptions(massTolerance);
                data = _rawFile.GetChromatogramData(settings, firstScanNumber, lastScanNumber, massOptions);
            }
            else
            {
                data = _rawFile.GetChromatogramData(settings, firstScanNumber, lastScanNumber);
            }

            // The output has one trace per request, so every parallel array must have exactly
            // parameters.Count entries. Any mismatch throws instead of pairing traces with the
            // wrong requests.
            if ((data.PositionsArray.Length != data.ScanNumbersArray.Length)
                || (data.PositionsArray.Length != data.IntensitiesArray.Length)
                || (data.PositionsArray.Length != parameters.Count))
            {
                throw new TopDownException("Error encountered when parsing chromatogram data.");
            }

            // This method is an iterator, so the library call and the length check run only when
            // the result is first enumerated, not when the method is called.
            for (var j = 0; j < data.PositionsArray.Length; j++)
            {
                // The trace at index j is labeled with the trace type of request j; the pairing
                // relies on the library returning traces in request order.
                yield return new TimeScanIntensityData(
                    data.PositionsArray[j],
                    data.ScanNumbersArray[j],
                    data.IntensitiesArray[j],
                    parameters[j].TraceType);
            }
        }
        #region Private Thermo Functions

        private IChromatogramSettings GetThermoChromatogramSettings(IChromatogramParameters parameters)
        {
            var scanFilter = parameters.ScanFilter;
            // A null scan filter becomes a null filter string; otherwise the rules are written
            // into their string form for the library.
            var filter = scanFilter == null ? null : scanFilter.WriteString();
            var settings = new ChromatogramTraceSettings()
            {
                Filter = filter,
                Trace = GetThermoTraceType(parameters.TraceType),
                MassRanges = GetThermoMzRanges(parameters.MzRanges)
            };
            return settings;
        }

        private MassOptions GetThermoMassOptions(Tolerance massTolerance)
        {
            // Unit conversion can throw here, before any chromatogram data is read.
            return new MassOptions(massTolerance.Value, GetThermoToleranceUnits(massTolerance.Unit), 1);
        }

        private ToleranceUnits GetThermoToleranceUnits(MassUnit massUnit)
        {
            // Only Da and ppm are mapped, with Da becoming the library's amu unit.
            if (massUnit == MassUnit.Da)
            {
                return ToleranceUnits.amu;
            }
            else if (massUnit == MassUnit.ppm)
            {
                return ToleranceUnits.ppm;
            }
            else
            {
                // Any other unit throws, which stops the whole chromatogram request.
                throw new NotImplementedException($"Unsupported mass unit provided, {massUnit}");
            }
        }

        private ThermoFisher.CommonCore.Data.Business.Range[] GetThermoMzRanges(TopDown.SpectralProcessing.Range<double>[] ranges)
        {
            // Null passes through so that base peak and TIC requests, which carry no m/z ranges,
            // leave MassRanges unset.
            if (ranges == null)
            {
                return null;
            }
            else
            {
                // Each range keeps its Minimum and Maximum as the library range's low and high
                // ends; the fully qualified name avoids the Range alias declared at the top.
                return ranges.Select(x => new ThermoFisher.CommonCore.Data.Business.Range(x.Minimum, x.Maximum)).ToArray();
            }
        }

        private TraceType GetThermoTraceType(ChromatogramTraceType traceType)
        {
            switch (traceType)
            {
                case ChromatogramTraceType.MzRange:
                    return TraceType.MassRange;
                case ChromatogramTraceType.BasePeak:
                    return TraceType.BasePeak;
                case ChromatogramTraceType.TIC:
                    return TraceType.TIC;
                // Trace types other than MzRange, BasePeak and TIC throw rather than falling back
                // to a default trace.
                default:
                    throw new TopDownException("Unknown chromatogram trace type");
            }
        }
        #endregion

        #endregion


        /// <summary>
        /// Write the method file to disk (this is the actual instrument method, so it can be modified and re-loaded onto a machine)
        /// unlike mzML files that include limited info and only written wth a subset of SCANs in HTMS
        /// </summary>
        /// <param name="methodFilePath"></param>
        public void ExportMethodFile(string methodFilePath)
        {
            // Checked first so that a file without a method gets a separate message from a failed
            // export.
            if(!_rawFile.HasInstrumentMethod)
            {
                throw new TopDownException("No valid method file to export.");
            }
            // The library reports failure through its return value, which is turned into an
            // exception here.
            if(!_rawFile.ExportInstrumentMethod(methodFilePath, true))
            {
                throw new TopDownException("Failed to export a method file.");
            }
        }

        /// <summary>
        /// Return the lines in the .meth file as a collection.
        /// </summary>
        /// <returns></returns>
        public ICollection<string> GetMethodText()
        {
            List<string> methodTexts = new List<string>();
            if(!_rawFile.HasInstrumentMethod)
            {
                throw new TopDownException("No valid method file.");
            }

            // One method text per instrument; null or empty texts are skipped, so the list can be
            // shorter than InstrumentCount.
            for(int i=0; i < _rawFile.InstrumentCount; i++)
            {
                string method = _rawFile.GetInstrumentMethod(i);
                if (!method.IsNullOrEmpty())
                {
                    methodTexts.Add(method);
                }
            }

            return methodTexts;
        }
    }
}
