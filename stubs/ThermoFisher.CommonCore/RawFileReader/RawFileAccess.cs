// Stand-in for the instrument vendor's CommonCore data SDK (raw-file reader).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.IO;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.RawFileReader
{
    /// <summary>Reader of a raw file of the stand-in's format: what the writers stored, read back.</summary>
    internal class RawFileAccess : IRawDataExtended
    {
        private RawFileModel _model;
        private DeviceModel _device;

        public RawFileAccess(string fileName)
        {
            FileName = fileName;
            Load();
        }

        public string FileName { get; }
        public bool IsOpen { get; private set; }
        public bool IsError { get; private set; }
        /// <summary>
        /// FileError is a plain message string here, null after a successful Load. The vendor's
        /// interface gives an error object that carries the message instead.
        /// </summary>
        public string FileError { get; private set; }
        public bool InAcquisition { get { return _model != null && _model.InAcquisition; } }
        public DateTime CreationDate { get { return Model.Header.CreationDate; } }
        public string CreatorId { get { return Model.Header.WhoCreatedId; } }
        public string[] UserLabel { get { return (string[])(Model.UserLabels ?? new string[0]).Clone(); } }
        public InstrumentSelection SelectedInstrument { get; private set; } = new InstrumentSelection(0, Device.None);

        public FileHeader FileHeader
        {
            get
            {
                var h = Model.Header;
                return new FileHeader
                {
                    CreationDate = h.CreationDate, ModifiedDate = h.ModifiedDate, FileType = h.FileType, Revision = h.Revision,
                    WhoCreatedId = h.WhoCreatedId, WhoModifiedId = h.WhoModifiedId, FileDescription = h.FileDescription
                };
            }
        }

        public SampleInformation SampleInformation { get { return Model.Sample.DeepClone(); } }

        public int InstrumentCount { get { return Model.Devices.Count; } }

        public Device GetInstrumentType(int index)
        {
            return index >= 0 && index < Model.Devices.Count ? Model.Devices[index].Type : Device.None;
        }

        /// <summary>Selects the instrumentIndex-th (1-based) device of the type; ArgumentOutOfRangeException when there is none.</summary>
        public void SelectInstrument(Device instrumentType, int instrumentIndex)
        {
            var ofType = Model.Devices.Where(d => d.Type == instrumentType).ToList();
            if (instrumentIndex < 1 || instrumentIndex > ofType.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(instrumentIndex), "No " + instrumentType + " device number " + instrumentIndex + " in the file.");
            }
            _device = ofType[instrumentIndex - 1];
            SelectedInstrument = new InstrumentSelection(instrumentIndex, instrumentType);
        }

        public void SelectMsData()
        {
            SelectInstrument(Device.MS, 1);
        }

        public bool HasMsData { get { return Model.Devices.Any(d => d.Type == Device.MS); } }

        public InstrumentData GetInstrumentData()
        {
            return InstrumentData.From(Selected.Instrument);
        }

        public IRunHeader RunHeader { get { return new RunHeaderData(_device); } }
        public IRunHeader RunHeaderEx { get { return new RunHeaderData(_device); } }

        public ScanStatistics GetScanStatsForScanNumber(int scanNumber)
        {
            return ScanAt(scanNumber).Statistics.Clone();
        }

        public IScanEvent GetScanEventForScanNumber(int scanNumber)
        {
            return new ScanEventBuilder(ScanAt(scanNumber).Event);
        }

        public IScanFilter GetFilterForScanNumber(int scanNumber)
        {
            var filter = new ScanEventBuilder(ScanAt(scanNumber).Event);
            filter.MassPrecision = Selected.RunInfo.Precision > 0 ? Selected.RunInfo.Precision : 2;
            return filter;
        }

        /// <summary>The scan's segmented data; a statistics object given is filled with the scan's statistics.</summary>
        public SegmentedScan GetSegmentedScanFromScanNumber(int scanNumber, ScanStatistics stats)
        {
            var record = ScanAt(scanNumber);
            if (stats != null)
            {
                var s = record.Statistics;
                stats.ScanNumber = s.ScanNumber; stats.StartTime = s.StartTime; stats.TIC = s.TIC; stats.BasePeakMass = s.BasePeakMass;
                stats.BasePeakIntensity = s.BasePeakIntensity; stats.LowMass = s.LowMass; stats.HighMass = s.HighMass;
                stats.PacketCount = s.PacketCount; stats.PacketType = s.PacketType; stats.ScanEventNumber = s.ScanEventNumber;
                stats.SegmentNumber = s.SegmentNumber; stats.IsCentroidScan = s.IsCentroidScan; stats.ShortWavelength = s.ShortWavelength;
                stats.LongWavelength = s.LongWavelength; stats.ScanType = s.ScanType;
            }
            return record.Data.DeepClone();
        }

        /// <summary>The centroid stream (empty when the scan has none); reference and exception peaks only when asked for.</summary>
        public CentroidStream GetCentroidStream(int scanNumber, bool includeReferenceAndExceptionPeaks)
        {
            var record = ScanAt(scanNumber);
            if (record.Centroids == null)
            {
                return new CentroidStream { ScanNumber = scanNumber };
            }
            var stream = record.Centroids.DeepClone();
            if (!includeReferenceAndExceptionPeaks)
            {
                stream.SetLabelPeaks(stream.GetLabelPeaks().Where(p => (p.Flag & (PeakOptions.Reference | PeakOptions.Exception)) == 0).ToArray());
                stream.RefreshBaseDetails();
            }
            return stream;
        }

        public IAdvancedPacketData GetAdvancedPacketData(int scanNumber)
        {
            var record = ScanAt(scanNumber);
            return new AdvancedPacketData
            {
                CentroidData = record.Centroids == null ? null : record.Centroids.DeepClone(),
                NoiseData = record.Noise == null ? new NoiseAndBaseline[0] : record.Noise.Select(n => new NoiseAndBaseline { Mass = n.Mass, Noise = n.Noise, Baseline = n.Baseline }).ToArray(),
                Frequencies = record.Frequencies == null ? new double[0] : (double[])record.Frequencies.Clone()
            };
        }

        /// <summary>The extended blocks written with the scan; none gives an empty list.</summary>
        public IExtendedScanData GetExtendedScanData(int scanNumber)
        {
            var data = new ExtendedScanData();
            foreach (var segment in ScanAt(scanNumber).Extended ?? new List<IDataSegment>())
            {
                data.DataSegments.Add(segment);
            }
            return data;
        }

        /// <summary>The stand-in's format stores no additional scan bytes, so the array is empty.</summary>
        public byte[] GetAdditionalScanData(int scanNumber)
        {
            ScanAt(scanNumber);
            return new byte[0];
        }

        public double RetentionTimeFromScanNumber(int scanNumber)
        {
            return ScanAt(scanNumber).Statistics.StartTime;
        }

        /// <summary>The scan whose start time is closest to the time.</summary>
        public int ScanNumberFromRetentionTime(double time)
        {
            var scans = Selected.Scans;
            if (scans.Count == 0) return 0;
            int best = 0;
            for (int i = 1; i < scans.Count; i++)
            {
                if (Math.Abs(scans[i].Statistics.StartTime - time) < Math.Abs(scans[best].Statistics.StartTime - time)) best = i;
            }
            return best + 1;
        }

        public HeaderItem[] GetTrailerExtraHeaderInformation() { return CopyHeaders(Selected.TrailerHeader); }
        public HeaderItem[] GetStatusLogHeaderInformation() { return CopyHeaders(Selected.StatusHeader); }
        public HeaderItem[] GetTuneDataHeaderInformation() { return CopyHeaders(Selected.TuneHeader); }

        /// <summary>The scan's trailer row; empty when the scan (a scan of the file) has none.</summary>
        public object[] GetTrailerExtraValues(int scanNumber)
        {
            ScanAt(scanNumber);
            var rows = Selected.Trailers;
            return scanNumber <= rows.Count ? (object[])rows[scanNumber - 1].Clone() : new object[0];
        }

        /// <summary>
        /// The scan's trailer row as labels and texts; null when the device has no trailer rows at all,
        /// ArgumentOutOfRangeException when it has rows but none for this scan.
        /// </summary>
        public LogEntry GetTrailerExtraInformation(int scanNumber)
        {
            var rows = Selected.Trailers;
            if (rows.Count == 0) return null;
            if (scanNumber < 1 || scanNumber > rows.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(scanNumber), "No trailer extra row for scan " + scanNumber);
            }
            return Format(Selected.TrailerHeader, (object[])rows[scanNumber - 1].Clone());
        }

        public IStatusLogEntry GetStatusLogEntry(int index)
        {
            var e = Selected.StatusLog[index];
            return new StatusLogEntry(e.Key, (object[])e.Value.Clone());
        }

        /// <summary>The last entry logged at or before the time (the first entry when all are later).</summary>
        public IStatusLogEntry GetStatusLogEntry(double retentionTime)
        {
            var log = Selected.StatusLog;
            if (log.Count == 0) throw new ArgumentOutOfRangeException(nameof(retentionTime), "The status log is empty.");
            int best = 0;
            for (int i = 0; i < log.Count; i++)
            {
                if (log[i].Key <= retentionTime && log[i].Key >= log[best].Key) best = i;
            }
            return GetStatusLogEntry(best);
        }

        public object[] GetTuneDataValues(int index)
        {
            return (object[])Selected.Tunes[index].Clone();
        }

        public IErrorLogEntry GetErrorLogItem(int index)
        {
            var e = Selected.Errors[index];
            return new ErrorLogEntry(e.Key, e.Value);
        }

        /// <summary>
        /// One trace per setting over the scans startScan..endScan (start less than 1 = first, end less than 1 = last)
        /// that pass the setting's filter: TIC, base peak, or the summed intensity inside the mass ranges
        /// (a range of zero width is widened by the tolerance).
        /// </summary>
        public IChromatogramData GetChromatogramData(IChromatogramSettings[] settings, int startScan, int endScan, MassOptions toleranceOptions = null)
        {
            var scans = Selected.Scans;
            int first = startScan < 1 ? 1 : startScan;
            int last = endScan < 1 || endScan > scans.Count ? scans.Count : endScan;
            var parser = FilterParserFactory.CreateFilterParser();
            var data = new ChromatogramData(settings.Length);
            for (int t = 0; t < settings.Length; t++)
            {
                var s = settings[t];
                IScanFilter filter = string.IsNullOrEmpty(s.Filter) ? null : parser.GetFilterFromString(s.Filter);
                var times = new List<double>();
                var numbers = new List<int>();
                var intensities = new List<double>();
                for (int n = first; n <= last; n++)
                {
                    var record = scans[n - 1];
                    if (filter != null && !ScanFilterText.Matches(record.Event, filter, false, filter.MassPrecision)) continue;
                    times.Add(record.Statistics.StartTime);
                    numbers.Add(n);
                    intensities.Add(TraceValue(record, s, toleranceOptions));
                }
                data.PositionsArray[t] = times.ToArray();
                data.ScanNumbersArray[t] = numbers.ToArray();
                data.IntensitiesArray[t] = intensities.ToArray();
            }
            return data;
        }

        public bool HasInstrumentMethod { get { return Model.Methods.Count > 0; } }

        public string GetInstrumentMethod(int index)
        {
            return index >= 0 && index < Model.Methods.Count ? Model.Methods[index].Text : string.Empty;
        }

        public bool ExportInstrumentMethod(string methodFilePath, bool forceOverwrite)
        {
            if (!HasInstrumentMethod) return false;
            if (File.Exists(methodFilePath) && !forceOverwrite) return false;
            try
            {
                // Writes this format's own text layout, in which each instrument's part opens with
                // an "Instrument: " line. The vendor reader exports the embedded method file
                // instead.
                File.WriteAllText(methodFilePath, InstrumentMethodText.Join(Model.Methods));
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        public string[] GetAllInstrumentNamesFromInstrumentMethod() { return Model.Methods.Select(m => m.Name).ToArray(); }
        public string[] GetAllInstrumentFriendlyNamesFromInstrumentMethod() { return Model.Methods.Select(m => m.FriendlyName).ToArray(); }

        public bool RefreshViewOfFile()
        {
            var selection = SelectedInstrument;
            Load();
            if (!IsError && selection.DeviceType != Device.None)
            {
                try { SelectInstrument(selection.DeviceType, selection.InstrumentIndex); } catch (ArgumentOutOfRangeException) { }
            }
            return !IsError;
        }

        public IScanEvents ScanEvents
        {
            get
            {
                var events = new ScanEventsBuilder();
                if (Selected.EventSegments.Count > 0)
                {
                    foreach (var seg in Selected.EventSegments) events.AddSegment(seg.Select(e => (IScanEvent)new ScanEventBuilder(e)).ToArray());
                }
                else
                {
                    // No events were given to PrepareForRun: the distinct events of the scans, in order of first use.
                    events.AddSegment(Selected.Scans.Select(s => s.Event).GroupBy(e => e.ToString()).Select(g => (IScanEvent)new ScanEventBuilder(g.First())).ToArray());
                }
                return events;
            }
        }

        public IList<IScanEvent> GetScanEvents(int firstScanNumber, int lastScanNumber)
        {
            var list = new List<IScanEvent>();
            for (int n = firstScanNumber; n <= lastScanNumber; n++) list.Add(GetScanEventForScanNumber(n));
            return list;
        }

        public MassOptions DefaultMassOptions()
        {
            return new MassOptions(10, ToleranceUnits.ppm, Selected.RunInfo.Precision > 0 ? Selected.RunInfo.Precision : 2);
        }

        /// <summary>The mean of the scans (see ScanMath); null when the list is empty.</summary>
        public Scan AverageScans(List<int> scanNumbers, MassOptions options, FtAverageOptions ftOptions, bool alwaysMergeSegments = false)
        {
            if (scanNumbers == null || scanNumbers.Count == 0) return null;
            var scans = scanNumbers.Select(n => Scan.FromFile(this, n)).ToList();
            return ScanMath.Combine(scans, options ?? DefaultMassOptions(), scans.Count, ftOptions != null && ftOptions.UseNoiseTableWhenAvailable);
        }

        public Scan AverageScansInTimeRange(double startTime, double endTime, IScanFilter filter, MassOptions options, FtAverageOptions ftOptions)
        {
            return AverageScans(ScansIn(new[] { new Range(startTime, endTime) }, filter), options, ftOptions);
        }

        public Scan AverageAndSubtractScans(List<int> foregroundScans, List<int> backgroundScans, MassOptions options, FtAverageOptions ftOptions)
        {
            var foreground = AverageScans(foregroundScans, options, ftOptions);
            if (foreground == null) return null;
            var background = AverageScans(backgroundScans, options, ftOptions);
            return background == null ? foreground : ScanMath.Subtract(foreground, background, options ?? DefaultMassOptions());
        }

        public Scan AverageAndSubtractScans(IRangeAccess foregroundTimeRange, IList<Range> backgroundTimeRanges, IScanFilter filter, MassOptions options, FtAverageOptions ftOptions)
        {
            return AverageAndSubtractScans(ScansIn(new[] { foregroundTimeRange }, filter), ScansIn(backgroundTimeRanges, filter), options, ftOptions);
        }

        public Scan AverageAndSubtractScans(IRangeAccess foregroundTimeRange, IList<Range> backgroundTimeRanges, string filter, MassOptions options, FtAverageOptions ftOptions)
        {
            var parsed = string.IsNullOrEmpty(filter) ? null : FilterParserFactory.CreateFilterParser().GetFilterFromString(filter);
            return AverageAndSubtractScans(foregroundTimeRange, backgroundTimeRanges, parsed, options, ftOptions);
        }

        /// <summary>As by time ranges, taking only scans whose event carries the compound name.</summary>
        public Scan AverageAndSubtractScansForCompound(IRangeAccess foregroundTimeRange, IList<Range> backgroundTimeRanges, string compound, MassOptions options, FtAverageOptions ftOptions)
        {
            Func<int, bool> ofCompound = n => string.Equals(ScanAt(n).Event.Name, compound, StringComparison.Ordinal);
            var foreground = ScansIn(new[] { foregroundTimeRange }, null).Where(ofCompound).ToList();
            var background = ScansIn(backgroundTimeRanges, null).Where(ofCompound).ToList();
            return AverageAndSubtractScans(foreground, background, options, ftOptions);
        }

        public void Dispose()
        {
            // Only IsOpen is cleared. The model loaded into memory stays, so later calls still
            // read from it, whereas the vendor reader releases the file when disposed.
            IsOpen = false;
        }

        // ---- helpers ----

        private RawFileModel Model
        {
            get
            {
                if (_model == null) throw new InvalidOperationException("The raw file is not open: " + FileError);
                return _model;
            }
        }

        private DeviceModel Selected
        {
            get
            {
                if (_device == null) throw new InvalidOperationException("No instrument is selected.");
                return _device;
            }
        }

        private void Load()
        {
            try
            {
                _model = RawFileFormat.Load(FileName);
                IsOpen = true;
                IsError = false;
                FileError = null;
                _device = _model.Devices.FirstOrDefault();
                if (_device != null)
                {
                    SelectedInstrument = new InstrumentSelection(_model.Devices.Where(d => d.Type == _device.Type).ToList().IndexOf(_device) + 1, _device.Type);
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is InvalidDataException || e is ArgumentException || e is NotSupportedException)
            {
                IsError = true;
                IsOpen = false;
                FileError = e.Message;
            }
        }

        private ScanRecord ScanAt(int scanNumber)
        {
            var scans = Selected.Scans;
            if (scanNumber < 1 || scanNumber > scans.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(scanNumber), "Scan " + scanNumber + " is not in the file (1.." + scans.Count + ").");
            }
            return scans[scanNumber - 1];
        }

        private List<int> ScansIn(IEnumerable<IRangeAccess> timeRanges, IScanFilter filter)
        {
            var ranges = (timeRanges ?? new IRangeAccess[0]).Where(r => r != null).ToList();
            var result = new List<int>();
            var scans = Selected.Scans;
            for (int i = 0; i < scans.Count; i++)
            {
                double t = scans[i].Statistics.StartTime;
                if (!ranges.Any(r => t >= r.Low && t <= r.High)) continue;
                if (filter != null && !ScanFilterText.Matches(scans[i].Event, filter, false, filter.MassPrecision)) continue;
                result.Add(i + 1);
            }
            return result;
        }

        private static double TraceValue(ScanRecord record, IChromatogramSettings s, MassOptions tolerance)
        {
            bool centroids = record.Centroids != null && record.Centroids.Length > 0;
            double[] masses = centroids ? record.Centroids.Masses : record.Data.Positions;
            double[] intensities = centroids ? record.Centroids.Intensities : record.Data.Intensities;
            int count = centroids ? record.Centroids.Length : masses.Length;
            var ranges = s.MassRanges;
            bool hasRanges = ranges != null && ranges.Length > 0;
            if (!hasRanges && s.Trace == TraceType.TIC) return record.Statistics.TIC;
            if (!hasRanges && s.Trace == TraceType.BasePeak) return record.Statistics.BasePeakIntensity;
            double sum = 0, max = 0;
            for (int i = 0; i < count; i++)
            {
                bool inside = !hasRanges || ranges.Any(r =>
                {
                    double widen = r.High - r.Low <= 0 && tolerance != null ? tolerance.GetToleranceAtMass(r.Low) : 0;
                    return masses[i] >= r.Low - widen && masses[i] <= r.High + widen;
                });
                if (!inside) continue;
                sum += intensities[i];
                if (intensities[i] > max) max = intensities[i];
            }
            return s.Trace == TraceType.BasePeak ? max : sum;
        }

        private static HeaderItem[] CopyHeaders(HeaderItem[] items)
        {
            return items.Select(h => new HeaderItem(h.Label, h.DataType, h.StringLengthOrPrecision, h.IsScientificNotation)).ToArray();
        }

        /// <summary>Labels and text values of a record; numbers in the current culture, flags as True/False, Yes/No, On/Off.</summary>
        private static LogEntry Format(HeaderItem[] header, object[] values)
        {
            int n = Math.Max(header.Length, values.Length);
            var labels = new string[n];
            var text = new string[n];
            for (int i = 0; i < n; i++)
            {
                var h = i < header.Length ? header[i] : new HeaderItem();
                labels[i] = h.Label;
                object v = i < values.Length ? values[i] : null;
                if (v == null)
                {
                    text[i] = string.Empty;
                }
                else if (v is bool b)
                {
                    text[i] = h.DataType == GenericDataTypes.YESNO ? (b ? "Yes" : "No") : h.DataType == GenericDataTypes.ONOFF ? (b ? "On" : "Off") : (b ? "True" : "False");
                }
                else if ((v is double || v is float) && (h.DataType == GenericDataTypes.DOUBLE || h.DataType == GenericDataTypes.FLOAT) && h.StringLengthOrPrecision > 0)
                {
                    text[i] = Convert.ToDouble(v).ToString((h.IsScientificNotation ? "E" : "F") + h.StringLengthOrPrecision, CultureInfo.CurrentCulture);
                }
                else
                {
                    text[i] = Convert.ToString(v, CultureInfo.CurrentCulture);
                }
            }
            return new LogEntry(labels, text);
        }

        private class StatusLogEntry : IStatusLogEntry
        {
            public StatusLogEntry(double time, object[] values) { Time = time; Values = values; }
            public double Time { get; }
            public object[] Values { get; }
        }

        private class ErrorLogEntry : IErrorLogEntry
        {
            public ErrorLogEntry(double time, string message) { RetentionTime = time; Message = message; }
            public double RetentionTime { get; }
            public string Message { get; }
        }

        private class ExtendedScanData : IExtendedScanData
        {
            public IList<IDataSegment> DataSegments { get; } = new List<IDataSegment>();
        }

        private class ChromatogramData : IChromatogramData
        {
            public ChromatogramData(int traces)
            {
                PositionsArray = new double[traces][];
                ScanNumbersArray = new int[traces][];
                IntensitiesArray = new double[traces][];
            }

            public int Length { get { return PositionsArray.Length; } }
            public double[][] PositionsArray { get; }
            public int[][] ScanNumbersArray { get; }
            public double[][] IntensitiesArray { get; }
        }
    }
}
