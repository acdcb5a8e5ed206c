/*
 * Reads mzML mass-spectrometry files through a sub-stream factory that returns byte ranges of the
 * file, so each spectrum is parsed from its own bytes rather than from the whole document.
 * Creation first builds an index that maps scan numbers to byte chunks. It takes that index from
 * the file's indexList, found through the indexListOffset near the end of the file, or else builds
 * it by scanning every line, and every later read depends on it. Single-scan calls read one chunk.
 * Range calls read one contiguous span, cut it into per-scan streams, parse each with a
 * forward-only XmlReader, and apply scan filters once a spectrum's metadata has been read.
 * Chromatograms come from a stored TIC chromatogram when the index has one, or are computed from
 * the spectra. Centroiding and averaging are passed to the injected centroider and averager.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;
using TopDown.SpectralProcessing;
using InstrumentDataType = TopDown.InstrumentData.InstrumentDataType;
using TopDown.MassSpectrometry;
using TopDown;
using System.Runtime.CompilerServices;
using TopDown.Tools;
using TopDownProteomics.MassSpectrometry;

namespace TopDown.IO.Mzml
{
    /// <summary>
    /// After creation only the stream factory can change, and only in a clone. Every public read
    /// resolves scan numbers through the shared index built in Create, so a scan number missing
    /// from that index cannot be read.
    /// </summary>
    public class MzmlFileReader : IInstrumentDataFileReaderExtended, IInstrumentSpectralAverager
    {

        #region Properties

        public string FilePath { get; private set; }
        /// <summary>
        /// Async must be true because every reader here is driven with ReadAsync and the other
        /// async XmlReader methods, which throw InvalidOperationException on a reader created
        /// without it.
        /// </summary>
        private static readonly XmlReaderSettings _xmlReaderSettings = new XmlReaderSettings { Async = true };
        /// <summary>
        /// Each alternative has its own capturing group, and only the group that matched has a
        /// non-empty value. ParseSpectrumIndex relies on this when it takes the first group that
        /// parses as an int. Example: an idRef ending in "scan=42" fills group 1 with "42", and
        /// groups 2 to 4 stay empty.
        /// </summary>
        private static Regex _scanRegex = new Regex("scan=([0-9]+)|scanId=([0-9]+)|spectrum=([0-9]+)|cycle=([0-9]+)");
        /// <summary>
        /// Captures the digits of the indexListOffset element from the tail text that
        /// FindIndexOffset reads.
        /// </summary>
        private static Regex _indexRegex = new Regex("<indexListOffset>(\\d+)</indexListOffset>");
        /// <summary>
        /// Byte count read from the file start by GetTimeStamp, GetProcessingParameters and
        /// GetInstrumentConfigurations, and from a chromatogram's offset by GetChromatogram.
        /// Elements past this window are not seen by those methods.
        /// </summary>
        private static int _substreamSizeBytes = 1000000;
        /// <summary>
        /// These accession strings are compared against cvParam accession attributes in
        /// ParseScanWindow and ParseSpectrum to pick out scan window limits, MS level and the
        /// centroid or profile peak type.
        /// </summary>
        private static string _scanWindowLowerLimitAccession = "MS:1000501";
        private static string _scanWindowUpperLimitAccession = "MS:1000500";
        private static string _msLevelAccession = "MS:1000511";
        private static string _centroidSpectrumAccession = "MS:1000127";
        private static string _profileSpectrumAccession = "MS:1000128";
        /// <summary>
        /// Unit accessions for retention time. Values in the minutes unit are kept as they are and
        /// values in the seconds unit are divided by 60, so every time this reader returns is in
        /// minutes.
        /// </summary>
        private const string _minutesAccession = "UO:0000031";
        private const string _secondsAccession = "UO:0000010";
        /// <summary>
        /// This field is not readonly so that CloneWithNewStreamFactory can swap in a different
        /// factory. Dispose releases whichever factory the instance holds.
        /// </summary>
        private ISubStreamFactory _streamFactory;

        /// <summary>
        /// Built once before construction and shared by clones. SpectrumIndex maps a scan number to
        /// the byte chunk holding its spectrum element, and ChromatogramIndex maps a chromatogram
        /// id to the byte offset where it starts.
        /// </summary>
        internal readonly MzmlIndices _indices;
        internal readonly IAverager _averager;
        internal readonly ICentroider _centroider;

        internal record MzmlIndices
        (
            Dictionary<int, Chunk> SpectrumIndex,
            Dictionary<string, long> ChromatogramIndex
        );

        #endregion

        #region Public Methods

        /// <summary>
        /// The index is built before the constructor runs because the constructor derives
        /// FirstScanNumber and LastScanNumber from it. calculateIndices allows a full-file scan
        /// when the stored index is missing or unreadable. forceSequentialIndicesFromOne numbers
        /// the stored index entries 1, 2, 3 in order and ignores their idRef text.
        /// </summary>
        public static async Task<MzmlFileReader> Create(ISubStreamFactory subStreamFactory, ICentroider centroider, IAverager averager, bool calculateIndices = true, bool forceSequentialIndicesFromOne = false, CancellationToken token = default)
        {
            return new MzmlFileReader
            (
                await GetIndices(subStreamFactory, calculateIndices, forceSequentialIndicesFromOne, token),
                subStreamFactory,
                centroider,
                averager
            );
        }

        /// <summary>
        /// The opened file stream goes into the factory, and Dispose on the returned reader
        /// releases that factory. FilePath is set only by this overload, so readers built from a
        /// stream or a factory leave it null.
        /// </summary>
        public static async Task<MzmlFileReader> Create(string filePath, ICentroider centroider, IAverager averager, bool calculateIndices = true, bool forceSequentialIndicesFromOne = false, CancellationToken token = default)
        {
            var reader = await Create(new StreamSubStreamFactory(File.OpenRead(filePath)), centroider, averager, calculateIndices, forceSequentialIndicesFromOne, token);
            reader.FilePath = filePath;
            return reader;
        }

        public static async Task<MzmlFileReader> Create(Stream stream, ICentroider centroider, IAverager averager, bool calculateIndices = true, bool forceSequentialIndicesFromOne = false, CancellationToken token = default)
        {
            return await Create(new StreamSubStreamFactory(stream), centroider, averager, calculateIndices, forceSequentialIndicesFromOne, token);
        }

        #endregion
        #region IInstrumentDataFileReader Methods

        /// <summary>
        /// No method detection is done for mzML, so the result is always NotSpecified.
        /// </summary>
        public InstrumentDataType DetectInstrumentDataMethod()
        {
            return InstrumentDataType.NotSpecified;
        }
        /// <summary>
        /// Parses metadata only. With includeData false, ParseSpectrum stops at the binary data
        /// list, so no arrays are decoded.
        /// </summary>
        public async Task<IScanInfo> GetScanInfo(int scanNumber, CancellationToken cancellationToken = default)
        {
            return await GetSpectrum(scanNumber, false, cancellationToken);
        }
        /// <summary>
        /// Reads at most the first window of the file and returns the run element's startTimeStamp.
        /// It stops at spectrumList, because run metadata precedes the spectra, and returns null
        /// when the attribute is missing or empty. DateTime.Parse throws FormatException on text it
        /// cannot read.
        /// </summary>
        private async Task<DateTime?> GetTimeStamp(CancellationToken token)
        {
            await using var stream = await _streamFactory.GetStream(0, _substreamSizeBytes, token);
            using var reader = GetXmlReader(stream);

            while (await reader.ReadAsync())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "spectrumList") break;

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "run")
                {

                    string? timeStamp = reader.GetAttribute("startTimeStamp");

                    if (!String.IsNullOrEmpty(timeStamp))
                    {
                        return DateTime.Parse(timeStamp);
                    }

                }

            }

            return null;

        }

        /// <summary>
        /// Holds one dataProcessing element's id and its userParam and cvParam entries, in document
        /// order.
        /// </summary>
        public class MzmlProcessingMethod
        {

            public MzmlProcessingMethod(string name)
            {
                Name = name;
                Parameters = new List<MzmlParameter>();
            }

            public string Name { get; }
            public List<MzmlParameter> Parameters { get; set; }

        }

        /// <summary>
        /// Retrieves all of the processing parameters associated with an mzml file.
        /// </summary>
        /// <returns></returns>
        public async Task<IList<MzmlProcessingMethod>> GetProcessingParameters(CancellationToken cancellationToken = default)
        {
            var processingMethods = new List<MzmlProcessingMethod>();

            await using var stream = await _streamFactory.GetStream(0, _substreamSizeBytes, cancellationToken);
            using var reader = GetXmlReader(stream);

            while (await reader.ReadAsync())
            {
                if (cancellationToken.IsCancellationRequested) break;

                // The loop also stops on cancellation, and the methods gathered so far are then
                // returned without an exception.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "dataProcessingList") break;

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "dataProcessing")
                {

                    string? id = reader.GetAttribute("id");

                    // A dataProcessing element without an id is skipped. Its child params are then
                    // met by the outer loop, which only reacts to dataProcessing starts, so they
                    // are dropped.
                    if (!string.IsNullOrEmpty(id))
                    {

                        MzmlProcessingMethod dataProcessing = new(id);

                        // The inner loop consumes the element through its end tag, and the method
                        // is added only when that end tag is read. A dataProcessing element cut
                        // off by the end of the window is therefore not returned.
                        while (await reader.ReadAsync())
                        {

                            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "dataProcessing")
                            {
                                processingMethods.Add(dataProcessing);
                                break;
                            }

                            if (reader.Name == "userParam")
                            {

                                string? name = reader.GetAttribute("name");
                                string? value = reader.GetAttribute("value");

                                // A userParam without a name is dropped, while a null value is
                                // kept.
                                if (!string.IsNullOrEmpty(name))
                                {
                                    dataProcessing.Parameters.Add(new MzmlUserParameter(name, value));
                                }

                            }
                            else if (reader.Name == "cvParam")
                            {

                                string? cvRef = reader.GetAttribute("cvRef");
                                string? accession = reader.GetAttribute("accession");
                                string? name = reader.GetAttribute("name");
                                string? value = reader.GetAttribute("value");

                                // A cvParam is kept only when both accession and name are present.
                                // value and cvRef may be null.
                                if (!string.IsNullOrEmpty(accession) && !string.IsNullOrEmpty(name))
                                {
                                    dataProcessing.Parameters.Add(new MzmlCvParameter(accession, name, value, cvRef));
                                }

                            }

                        }

                    }

                }

            }

            return processingMethods;

        }

        /// <summary>
        /// Retrieves all of the instrument configuration parameters associated with an mzml file.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IList<MzmlInstrumentConfiguration>> GetInstrumentConfigurations(CancellationToken cancellationToken = default)
        {

            List<MzmlInstrumentConfiguration> instrumentConfigurations = new();

            await using var stream = await _streamFactory.GetStream(0, _substreamSizeBytes, cancellationToken);
            using var reader = GetXmlReader(stream);

            while (await reader.ReadAsync())
            {

                // Cancellation ends the scan quietly, and the configurations collected so far are
                // returned.
                if (cancellationToken.IsCancellationRequested) break;

                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "instrumentConfigurationList") break;

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "instrumentConfiguration")
                {

                    List<MzmlCvParameter> baseParameters = new();
                    List<MzmlCvParameter> sourceParameters = new();
                    List<MzmlCvParameter> analyzerParameters = new();
                    List<MzmlCvParameter> detectorParameters = new();

                    string? id = reader.GetAttribute("id");

                    while (await reader.ReadAsync())
                    {

                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "instrumentConfiguration") break;

                        // cvParams met before componentList, directly under the configuration, go
                        // into the base list. Once componentList has been consumed, its nested
                        // cvParams never reach this check.
                        if (reader.Name == "cvParam")
                        {
                            AddCvParam(reader, baseParameters);
                        }

                        if (reader.NodeType == XmlNodeType.Element && reader.Name == "componentList")
                        {

                            // Each source, analyzer or detector start tag hands the reader to
                            // AddComponentListCvParamAsync. That method consumes through the
                            // matching end tag, so this loop next sees the following component or
                            // the componentList end.
                            while (await reader.ReadAsync())
                            {

                                if (reader.Name == "source")
                                {
                                    await AddComponentListCvParamAsync(reader, reader.Name, sourceParameters);
                                }
                                else if (reader.Name == "analyzer")
                                {
                                    await AddComponentListCvParamAsync(reader, reader.Name, analyzerParameters);
                                }
                                else if (reader.Name == "detector")
                                {
                                    await AddComponentListCvParamAsync(reader, reader.Name, detectorParameters);
                                }

                                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "componentList") break;

                            }
                        }
                    }

                    // A configuration is added once its end tag is read, or when the window ends
                    // first, in which case the lists hold whatever was read.
                    instrumentConfigurations.Add(new MzmlInstrumentConfiguration(baseParameters, sourceParameters, analyzerParameters, detectorParameters));

                }

            }

            return instrumentConfigurations;

        }
        /// <summary>
        /// Consumes everything up to the end tag named by name and adds every cvParam found inside
        /// to the list passed in. The caller picks source, analyzer or detector by the list it
        /// passes.
        /// </summary>
        private async Task AddComponentListCvParamAsync(XmlReader reader, string name, IList<MzmlCvParameter> detectorParameters)
        {
            while (await reader.ReadAsync())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name) break;

                if (reader.Name == "cvParam")
                {
                    AddCvParam(reader, detectorParameters);
                }
            }
        }
        /// <summary>
        /// Reads attributes at the reader's current position without moving it. Entries lacking an
        /// accession or a name are dropped.
        /// </summary>
        private void AddCvParam(XmlReader reader, IList<MzmlCvParameter> parameters)
        {

            string? cvRef = reader.GetAttribute("cvRef");
            string? accession = reader.GetAttribute("accession");
            string? name = reader.GetAttribute("name");
            string? value = reader.GetAttribute("value");

            if (!string.IsNullOrEmpty(accession) && !string.IsNullOrEmpty(name))
            {
                parameters.Add(new MzmlCvParameter(accession, name, value, cvRef));
            }

        }


        #endregion

        #region IInstrumentDataFileReaderExtended Methods
        /// <summary>
        /// The width is the sum of the first precursor's two isolation offsets. Example: a lower
        /// offset of 1.5 and an upper offset of 1.5 give 3.0. Offsets whose cvParams were absent
        /// stay 0. Only metadata is parsed, and a scan without precursors throws TopDownException.
        /// </summary>
        public async Task<double> GetIsolationWindowWidth(int scanNumber)
        {
            var spectrum = await GetSpectrum(scanNumber, false, CancellationToken.None);
            if (!spectrum.Precursors.Any())
            {
                throw new TopDownException("Cannot find isolation window because there are no precursor ions.");
            }
            var precursor = spectrum.Precursors.First();
            return precursor.IsolationWindowLowerOffset + precursor.IsolationWindowUpperOffset;
        }

        public Task<ITimeScanIntensityData> GetBasePeakChromatogram(IScanFilterRules? filterRules = null, CancellationToken token = default)
        {
            // The base peak trace is always computed from the spectra, never read from a stored
            // chromatogram.
            return CalculateChromatogram(ChromatogramTraceType.BasePeak, filterRules, null, token);
        }

        public Task<ITimeScanIntensityData> GetSelectedIonChromatogram(Range<double> mzRange, IScanFilterRules? filterRules = null, CancellationToken token = default)
        {
            // The selected-ion trace is always computed. It sums intensities inside mzRange for
            // every scan, so both m/z and intensity arrays are decoded.
            return CalculateChromatogram(ChromatogramTraceType.MzRange, filterRules, mzRange, token);
        }

        public async Task<ITimeScanIntensityData> GetTotalIonChromatogram(IScanFilterRules? filterRules = null, CancellationToken token = default)
        {

            // The stored chromatogram is used only when the index has an entry with the exact key
            // "TIC". Otherwise the trace is computed from every spectrum.
            long? offset = null;
            if(_indices.ChromatogramIndex != null)
            {
                foreach(var pair in _indices.ChromatogramIndex)
                {
                    if(pair.Key == "TIC")
                    {
                        offset = pair.Value;
                    }
                }
            }

            if (offset is null)
            {
                return await CalculateChromatogram(ChromatogramTraceType.TIC, filterRules, null, token);
            }

            var chromatogram = await GetChromatogram(offset.Value, ChromatogramTraceType.TIC, token);

            var scans = chromatogram.GetScanNumbers();

            // When the stored chromatogram has no scan numbers but has exactly one point per
            // indexed spectrum, the index keys are paired with its points by position, in the
            // dictionary's enumeration order.
            if ((scans is null || !scans.Any()) && chromatogram.Length == _indices.SpectrumIndex.Count)
            {
                scans = GetScanNumbers();
                chromatogram = new TimeScanIntensityData(chromatogram.GetTimes(), scans, chromatogram.GetIntensities(), chromatogram.TraceType);
            }

            // With a filter, the spectra are re-read with metadata only and filtered, and each
            // passing scan takes its intensity from the stored trace by scan number. Example: the
            // stored trace has scans 1, 2, 3 with intensities 10, 20, 30 and only scan 2 passes,
            // so the result is one point, 20, at scan 2's own retention time.
            if (filterRules is not null)
            {
                if (scans is not null)
                {
                    var scanRange = new Range<int>(FirstScanNumber, LastScanNumber);
                    var spectra = (await GetFilteredMzmlSpectrumElements(scanRange, Array.Empty<DataArrayType>(), filterRules, token).ToListAsync()).ToList();
                    var timesToFilter = new double[spectra.Count];
                    var intensitiesToFilter = new double[spectra.Count];
                    var scanNumbersToFilter = new int[spectra.Count];
                    var intensities = chromatogram.GetIntensities();

                    var intensityLookup = new Dictionary<int, double>();
                    for (int i = 0; i < scans.Length; i++)
                    {
                        intensityLookup[scans[i]] = intensities[i];
                    }
                    for (int i = 0; i < spectra.Count; i++)
                    {
                        timesToFilter[i] = spectra[i].RetentionTime ?? throw new InvalidCastException("Retention time cannot be null.");
                        scanNumbersToFilter[i] = spectra[i].ScanNumber;
                        if (!intensityLookup.TryGetValue(scanNumbersToFilter[i], out var intensity))
                        {
                            // Every filtered scan must appear in the stored trace. A scan missing
                            // from it throws instead of being skipped.
                            throw new TopDownException("Scan number missing from total ion chromatogram.");
                        }
                        intensitiesToFilter[i] = intensity;
                    }
                    return new TimeScanIntensityData(timesToFilter, scanNumbersToFilter, intensitiesToFilter, ChromatogramTraceType.TIC);
                }
                else
                {
                    // A stored trace without scan numbers cannot be matched to the filtered scans,
                    // so the filtered trace is computed from the spectra instead.
                    return await CalculateChromatogram(ChromatogramTraceType.TIC, filterRules, null, token);
                }

            }

            return chromatogram;

        }

        /// <summary>
        /// Returns the index keys in the dictionary's enumeration order, with no sorting, so
        /// callers pairing them by position depend on that order.
        /// </summary>
        private int[] GetScanNumbers()
        {

            int i = 0;

            int[] scans = new int[_indices.SpectrumIndex.Count];

            foreach (var key in _indices.SpectrumIndex.Keys)
            {
                scans[i++] = key;
            }

            return scans;

        }

        /// <summary>
        /// Streams every spectrum from FirstScanNumber to LastScanNumber that passes the filter and
        /// produces one point per spectrum. TIC is the sum of intensities, base peak is the maximum
        /// intensity, and MzRange is the sum inside the range. Only intensities are decoded, plus
        /// m/z for MzRange, to keep reads small.
        /// </summary>
        private async Task<ITimeScanIntensityData> CalculateChromatogram(ChromatogramTraceType traceType, IScanFilterRules? scanFilter = null, Range<double>? mzRange = null, CancellationToken token = default)
        {

            var scanRange = new Range<int>(FirstScanNumber, LastScanNumber);

            // LastScanNumber is used only as a starting capacity for the lists; they still grow if
            // more points arrive.
            int initialCapacity = LastScanNumber;

            var scans = new List<int>(initialCapacity);
            var times = new List<double>(initialCapacity);
            var intensities = new List<double>(initialCapacity);
            var dataArrayTypes = traceType == ChromatogramTraceType.MzRange ? new[] { DataArrayType.Intensity, DataArrayType.Mz } : new[] { DataArrayType.Intensity };

            await foreach (var spectrum in GetFilteredMzmlSpectrumElements(scanRange, dataArrayTypes, scanFilter, token))
            {
                scans.Add(spectrum.ScanNumber);
                // Every spectrum in the trace must carry a retention time. One without it aborts
                // the whole chromatogram.
                times.Add(spectrum.RetentionTime ?? throw new TopDownException("Retention time is required for chromatograms."));

                double intensity = traceType switch
                {
                    ChromatogramTraceType.TIC => spectrum.GetTotalIonCurrent(),
                    ChromatogramTraceType.BasePeak => spectrum.GetBasePeak(),
                    ChromatogramTraceType.MzRange => mzRange.HasValue ? spectrum.GetMzRangeIntensity(mzRange.Value) : throw new InvalidCastException("Mz Range not provided."),
                    _ => throw new NotImplementedException()
                };

                intensities.Add(intensity);

            }

            return new TimeScanIntensityData(times.ToArray(), scans.ToArray(), intensities.ToArray(), traceType);

        }
        private async Task<ITimeScanIntensityData> GetChromatogram(long offset, ChromatogramTraceType traceType, CancellationToken token)
        {
            // Reads one window starting at the chromatogram's offset. ParseChromatogram returns
            // null when no binaryDataArrayList appears before the chromatogram end or before the
            // window ends, and that null becomes NoMzmlChromatogramException here.
            await using var stream = await _streamFactory.GetStream(offset, _substreamSizeBytes, token);
            using var reader = GetXmlReader(stream);

            var chromatogram = await ParseChromatogram(reader, traceType, token);
            if (chromatogram is null)
            {
                throw new NoMzmlChromatogramException(traceType);
            }

            return chromatogram;
        }
        #endregion
        #region IInstrumentDataFileReader Methods
        /// <summary>
        /// These are the smallest and largest keys in the spectrum index. Scan numbers between them
        /// can be missing, and range reads skip those gaps.
        /// </summary>
        public int FirstScanNumber { get; }
        public int LastScanNumber { get; }

        public async Task<DateTime?> GetDateAcquired(CancellationToken token = default)
        {
            return await GetTimeStamp(token);
        }
        public async Task<IProfileSpectrum> GetProfileScanData(int scanNumber, CancellationToken cancellationToken = default)
        {
            // Unwraps the spectrum from GetProfileScanInfo, so it throws the same way when the
            // scan holds centroid data.
            return (await GetProfileScanInfo(scanNumber, cancellationToken)).Spectrum;
        }
        public async Task<ICentroidSpectrum> GetCentroidScanData(int scanNumber, CancellationToken cancellationToken = default)
        {
            // Unwraps the spectrum from GetCentroidScanInfo, which centroids profile scans on the
            // fly.
            return (await GetCentroidScanInfo(scanNumber, cancellationToken)).Spectrum;
        }
        #endregion
        #region IInstrumentDataFileReaderImplementation
        public async Task<ProfileScanInfo> GetProfileScanInfo(int scanNumber, CancellationToken cancellationToken = default)
        {
            // Decodes every recognized data array of the scan. A scan stored as centroid data has
            // no profile form and throws NoProfileSpectrumException.
            var spectrumInfo = await GetSpectrum(scanNumber, true, cancellationToken);
            if (spectrumInfo.GetSpectrum() is IProfileSpectrum spectrum)
            {
                return new ProfileScanInfo(spectrum, spectrumInfo);
            }
            throw new NoProfileSpectrumException(scanNumber);
        }
        public async Task<CentroidScanInfo> GetCentroidScanInfo(int scanNumber, CancellationToken cancellationToken = default)
        {
            // A profile scan is run through the centroider. Any other spectrum is cast to
            // ICentroidSpectrum as it is.
            var spectrumInfo = await GetSpectrum(scanNumber, true, cancellationToken);
            var spectrum = spectrumInfo.GetSpectrum();
            if (spectrum is IProfileSpectrum profileSpectrum)
            {
                return new CentroidScanInfo(_centroider.CalculateCentroidData(profileSpectrum), spectrumInfo);
            }
            return new CentroidScanInfo((ICentroidSpectrum)spectrum, spectrumInfo);
        }

        /// <summary>
        /// Retrieves a spectrum object base don a scan number.
        /// </summary>
        /// <param name="scanNumber"></param>
        /// <param name="includeData">Determines whether to retrieve the spectrum data or to simply parse the spectrum metadata (eg. scan number, retention time, etc.). Setting to false will save time and memory when the underlying data is not needed.</param>
        /// <param name="cancellationToken"></param>
        /// <returns>Object that represents a scan in an mzml filr.</returns>
        private async Task<MzmlSpectrum> GetSpectrum(int scanNumber, bool includeData, CancellationToken cancellationToken)
        {
            // Indexing the dictionary throws KeyNotFoundException for a scan number that is not in
            // the index. The stream covers exactly that scan's chunk.
            long offset = _indices.SpectrumIndex[scanNumber].Start;
            await using var stream = await _streamFactory.GetStream(offset, _indices.SpectrumIndex[scanNumber].Length, cancellationToken);
            using var reader = GetXmlReader(stream);
            return await ParseSpectrum(reader, includeData, scanNumber, cancellationToken);
        }

        /// <summary>
        /// Decodes every data array type for each filtered spectrum. A spectrum already in the
        /// requested form is passed through, and a profile spectrum is centroided when Centroid is
        /// requested. A centroid spectrum requested as Profile throws NoProfileSpectrumException,
        /// and any other mismatch throws TopDownException, which ends the enumeration.
        /// </summary>
        private async IAsyncEnumerable<(IMzSpectrum, IScanInfo)> GetFilteredSpectralData(Range<int> scanRange, IScanFilterRules? filter, PeakDataType dataType, [EnumeratorCancellation]CancellationToken cancellationToken)
        {

            var dataArrayTypes = GetAllDataTypes();
            await foreach (var spectrum in GetFilteredMzmlSpectrumElements(scanRange, dataArrayTypes, filter, cancellationToken))
            {
                var mzSpectrum = spectrum.GetSpectrum();

                if (spectrum.PeakDataType == dataType)
                {
                    yield return (mzSpectrum, spectrum);
                }
                else if (dataType == PeakDataType.Centroid && mzSpectrum is IProfileSpectrum profileSpectrum)
                {
                    yield return (_centroider.CalculateCentroidData(profileSpectrum), spectrum);
                }
                else
                {
                    if (dataType == PeakDataType.Profile)
                    {
                        throw new NoProfileSpectrumException(spectrum.ScanNumber);
                    }
                    throw new TopDownException($"Error retrieving data for spectrum {spectrum.ScanNumber}");
                }
            }
        }

        #endregion
        private async IAsyncEnumerable<MzmlSpectrum> GetFilteredMzmlSpectrumElements(Range<int> scanRange, ICollection<DataArrayType> dataTypesToFilter, IScanFilterRules? filter = null, [EnumeratorCancellation]CancellationToken cancellationToken = default)
        {

            // Both ends of the range must be indexed scan numbers. Otherwise nothing is yielded
            // and nothing is read.
            if (_indices.SpectrumIndex.ContainsKey(scanRange.Minimum) && _indices.SpectrumIndex.ContainsKey(scanRange.Maximum))
            {

                long offset = _indices.SpectrumIndex[scanRange.Minimum].Start;
                // The span runs from the first spectrum's start to the last spectrum's end, so one
                // read covers every spectrum in the range. Example: min starts at 1000, max starts
                // at 5000 with length 800, so size = 5000 - 1000 + 800 = 4800 bytes. The range
                // read itself uses the full long size.
                long size = _indices.SpectrumIndex[scanRange.Maximum].Start - offset + _indices.SpectrumIndex[scanRange.Maximum].Length;
                var bulkStream = await _streamFactory.GetStream(offset, size, cancellationToken);
                // Each yielded stream is an in-memory copy of one scan's chunk, cut from the bulk
                // stream in ascending scan order.
                await foreach(var (scanNumber, stream) in SeparateStreamsAsync(scanRange, bulkStream).WithCancellation(cancellationToken))
                {

                    using var reader = GetXmlReader(stream);

                    // A null selection is widened to every data array type, so callers that pass
                    // null get full spectra.
                    if (dataTypesToFilter == null)
                    {
                        dataTypesToFilter = GetAllDataTypes();
                    }

                    // The filter runs inside the selector, which ParseSpectrum calls when it
                    // reaches binaryDataArrayList. By then the level, retention time, precursors
                    // and scan windows written earlier in the element have been parsed. The
                    // selector's return value then decides which arrays are decoded.
                    bool passesFilter = false;
                    var mzmlSpectrum = await ParseSpectrum(reader, scanNumber, spectrum =>
                    {
                        passesFilter = filter is null || filter.PassesFilter(spectrum);
                        return dataTypesToFilter;
                    }, cancellationToken);

                    // passesFilter is set only inside the selector, so a spectrum element that has
                    // no binaryDataArrayList is never yielded, even without a filter.
                    if (passesFilter)
                    {
                        yield return mzmlSpectrum;
                    }

                }

            }

        }

        /// <summary>
        /// If enough data are being pulled from the underlying file, this method returns every possible data array type.
        /// </summary>
        /// <returns></returns>
        private ICollection<DataArrayType> GetAllDataTypes()
        {
            // Returns every DataArrayType value, so ParseBinaryDataArray keeps each array whose
            // type it recognizes.
            return Enum.GetValues(typeof(DataArrayType)).Cast<DataArrayType>().ToList();
        }

        #region Row Accessors
        public async IAsyncEnumerable<IScanInfo> GetScanInfos(IScanFilterRules? scanFilter = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var scanRange = new Range<int>(FirstScanNumber, LastScanNumber);
            // An empty type list lets the filter run and then makes ParseSpectrum stop at the data
            // list, so scan infos are produced without decoding any binary data.
            await foreach (var scan in GetFilteredMzmlSpectrumElements(scanRange, Array.Empty<DataArrayType>(), scanFilter, cancellationToken).WithCancellation(cancellationToken))
            {
                yield return scan;
            }
        }

        public async IAsyncEnumerable<CentroidScanInfo> GetCentroidScans(IScanFilterRules? scanFilter = null, [EnumeratorCancellation]CancellationToken cancellationToken = default)
        {
            await foreach (var scan in GetFilteredSpectralData(new Range<int>(FirstScanNumber, LastScanNumber), scanFilter, PeakDataType.Centroid, cancellationToken))
            {
                // GetFilteredSpectralData yields only centroid spectra for a Centroid request,
                // either as stored or produced by the centroider, so this cast matches what it
                // receives.
                yield return new CentroidScanInfo((ICentroidSpectrum)scan.Item1, scan.Item2);
            }
        }

        public async IAsyncEnumerable<ProfileScanInfo> GetProfileScans(IScanFilterRules? scanFilter = null, [EnumeratorCancellation]CancellationToken cancellationToken = default)
        {
            await foreach (var scan in GetFilteredSpectralData(new Range<int>(FirstScanNumber, LastScanNumber), scanFilter, PeakDataType.Profile, cancellationToken))
            {
                // For a Profile request GetFilteredSpectralData throws rather than yields when a
                // scan is not profile data, so every item reaching this cast is a profile
                // spectrum.
                yield return new ProfileScanInfo((IProfileSpectrum)scan.Item1, scan.Item2);
            }
        }
        #endregion
        #region Indexing

        /// <summary>
        /// Enumerable.Min and Max throw InvalidOperationException on an empty sequence, so the
        /// spectrum index must hold at least one scan or creation fails.
        /// </summary>
        private MzmlFileReader(MzmlIndices indices, ISubStreamFactory streamFactory, ICentroider centroider, IAverager averager, int? missingLevelOverride = null)
        {
            _indices = indices;
            _streamFactory = streamFactory;
            _centroider = centroider;
            _averager = averager;
            FirstScanNumber = _indices.SpectrumIndex.Min(x => x.Key);
            LastScanNumber = _indices.SpectrumIndex.Max(x => x.Key);
        }

        private MzmlFileReader(MzmlFileReader reader)
        {
            // The clone shares the index, the centroider and the averager by reference with the
            // source reader. Only the stream factory field is later replaced.
            _indices = reader._indices;
            _streamFactory = reader._streamFactory;
            _centroider = reader._centroider;
            _averager = reader._averager;
            FirstScanNumber = reader.FirstScanNumber;
            LastScanNumber = reader.LastScanNumber;
        }

        /// <summary>
        /// The clone reads the same index through a different factory. Dispose on the clone
        /// releases only the factory it was given, and the source reader keeps ownership of its
        /// own.
        /// </summary>
        internal MzmlFileReader CloneWithNewStreamFactory(ISubStreamFactory subStreamFactory)
        {
            return new MzmlFileReader(this)
            {
                _streamFactory = subStreamFactory
            };
        }

        private static XmlReader GetXmlReader(Stream stream)
        {
            return XmlReader.Create(stream, _xmlReaderSettings);
        }
        /// <summary>
        /// A stored index is tried first when FindIndexOffset found an offset. If parsing it throws
        /// anything, the whole file is scanned when calculateIndices is true, and the exception is
        /// rethrown otherwise. With no offset and no permission to scan, NoMzmlIndicesException is
        /// thrown.
        /// </summary>
        private static async Task<MzmlIndices> GetIndices(ISubStreamFactory subStream, bool calculateIndices, bool forceSequentialIndicesFromOne, CancellationToken token)
        {
            var offset = await FindIndexOffset(subStream, token);
            if (offset.HasValue)
            {
                try
                {
                    return await GetIndices(subStream, offset.Value,forceSequentialIndicesFromOne, token);
                }
                catch (Exception)
                {
                    if (calculateIndices)
                    {
                        return await CalculateIndices(subStream, token);
                    }
                    throw;
                }
            }
            if (calculateIndices)
            {
                return await CalculateIndices(subStream, token);
            }
            throw new NoMzmlIndicesException();
        }
        private static async Task<long?> FindIndexOffset(ISubStreamFactory streamFactory, CancellationToken token)
        {
            // Only the last 200 bytes are searched, so the indexListOffset element must lie within
            // the tail of the file.
            using var stream = await SubStreamFactoryUtility.GetStreamFromEnd(streamFactory, 200, token); // go to end of file
            using var reader = new StreamReader(stream);

            var text = await reader.ReadToEndAsync();

            var match = _indexRegex.Match(text);

            // Returns null when the tag is not in the tail or its digits do not fit in a long.
            if (match.Success && long.TryParse(match.Groups[1].Value, out var offset))
            {
                return offset;
            }

            return null;
        }
        /// <summary>
        /// Builds the index by scanning the file text. Spectra are numbered 1, 2, 3 in file order
        /// rather than by their ids. Chromatograms are keyed by an id made only of letters.
        /// </summary>
        private static async Task<MzmlIndices> CalculateIndices(ISubStreamFactory streamFactory, CancellationToken token)
        {
            var spectrumOffsets = new List<Tuple<int, long>>();
            var chromatogramOffsets = new Dictionary<string, long>();
            var spectrumIndex = new Dictionary<int, Chunk>();
            int currentSpectrumIndex = 0;

            await using (Stream stream = await streamFactory.GetTotalStream(token))
            using (StreamReader sr = new StreamReader(stream, new System.Text.UTF8Encoding(false), leaveOpen: true))
            using (TrackingTextReader tracker = new TrackingTextReader(sr))
            {
                // A one-character buffer keeps tracker.Position pointing just past each '<' read,
                // which the offset calculation needs.
                char[] buffer = new char[1];
                while (!token.IsCancellationRequested)
                {
                    // The scan covers the whole file, so every spectrum is indexed.
                    if (await tracker.ReadAsync(buffer) <= 0) break;

                    if (buffer[0] == '<')
                    {
                        // The position after reading '<' is one past the tag start, so subtracting
                        // 1 gives the byte offset of '<'; the preamble length adds back a
                        // byte-order mark that the StreamReader detected and skipped (the BOM-less
                        // encoding it starts with has none). This equals a byte offset only when
                        // the text is single-byte.
                        long index = tracker.Position - 1 + sr.CurrentEncoding.GetPreamble().Length;
                        // Reading the rest of the line means only the first '<' on each line is
                        // checked. Any other elements starting later on the same line are passed
                        // over.
                        var text = await tracker.ReadLineAsync();
                        if (text != null && text.StartsWith("spectrum ", StringComparison.Ordinal))
                        {
                            spectrumOffsets.Add(new Tuple<int, long>(++currentSpectrumIndex, index));
                        }
                        else if (text != null && text.StartsWith("chromatogram ", StringComparison.Ordinal))
                        {
                            // Example: a line starting with chromatogram and holding id="TIC"
                            // yields the key "TIC". An id with digits, spaces or other characters
                            // before the closing quote does not match and is skipped.
                            // Dictionary.Add throws ArgumentException when the same id appears
                            // twice.
                            var match = Regex.Match(text, "id=\"([a-zA-Z]+)\"");
                            if (match.Success && match.Groups.Count == 2)
                            {
                                chromatogramOffsets.Add(match.Groups[1].Value, index);
                            }
                        }
                    }
                }

                // The end position of the stream becomes the end of the last spectrum's chunk, so
                // that chunk runs to the end of the file.
                return new MzmlIndices(ConvertToChunks(spectrumOffsets, stream.Position), chromatogramOffsets);

            }

        }
        /// <summary>
        /// Reads from the indexList offset to the file end and parses the spectrum index and the
        /// chromatogram index. An index element that is absent leaves its dictionary empty.
        /// </summary>
        private static async Task<MzmlIndices> GetIndices(ISubStreamFactory streamFactory, long offset, bool forceSequentialIndicesFromOne, CancellationToken token)
        {
            // what is the end of the file?
            var length = await streamFactory.GetTotalLength(default);
            Dictionary<int, Chunk> spectrumIndex = new();
            Dictionary<string, long> chromatogramIndex = new();

            using Stream stream = await streamFactory.GetStream(offset, (long)(length! - offset), token);
            using (XmlReader reader = GetXmlReader(stream))
            {
                while (await reader.ReadAsync())
                {
                    if (token.IsCancellationRequested) break;
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "indexList") break;
                    else if (reader.NodeType == XmlNodeType.Element && reader.Name == "index")
                    {
                        string? name = reader.GetAttribute("name");
                        if (name == "spectrum")
                        {
                            // The indexList offset is passed as the end of the last spectrum's
                            // chunk. The last spectrum's bytes therefore run from its own start up
                            // to where the index begins.
                            spectrumIndex = await ParseSpectrumIndex(reader, offset, forceSequentialIndicesFromOne, token);
                        }
                        else if (name == "chromatogram")
                        {
                            chromatogramIndex = await ParseChromatogramIndex(reader, token);
                        }
                    }
                }
                return new MzmlIndices(spectrumIndex, chromatogramIndex);
            }

        }
        private static async Task<Dictionary<int, Chunk>> ParseSpectrumIndex(XmlReader reader, long offset, bool forceSequentialIndicesFromOne, CancellationToken token)
        {
            var index = new List<Tuple<int, long>>();

            while (await reader.ReadAsync())
            {

                if (token.IsCancellationRequested) break;
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "index") break;

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "offset")
                {

                    if (forceSequentialIndicesFromOne)
                    {
                        // Scans are numbered by their position among the offset entries: 1 for the
                        // first entry, 2 for the second, and so on.
                        await AddToIndex(index, index.Count + 1, reader);
                    }
                    else
                    {
                        string? scanNumberText = reader.GetAttribute("idRef");

                        if (scanNumberText == null)
                        {
                            throw new FormatException("Could not find 'idRef' attribute.");
                        }

                        // An idRef that contains none of the recognized key=number forms stops
                        // indexing with FormatException. GetIndices may then fall back to scanning
                        // the file.
                        var match = _scanRegex.Match(scanNumberText);
                        if (!match.Success)
                        {
                            throw new FormatException($"idRef '{scanNumberText}' was not recognized as a valid Scan number.");
                        }

                        var foundScan = false;

                        // Group 0 is the whole match, so the search starts at 1. Groups that did
                        // not take part in the match have empty values, so they fail TryParse and
                        // are skipped.
                        for (var groupIndex = 1; groupIndex < match.Groups.Count; groupIndex++)
                        {
                            int? scanNumber = null;
                            if (Int32.TryParse(match.Groups[groupIndex].Value, out int scanNumberFromIdRef))
                            {
                                scanNumber = scanNumberFromIdRef;
                            }

                            if (scanNumber.HasValue)
                            {
                                await AddToIndex(index, scanNumber.Value, reader);
                                foundScan = true;
                                break;
                            }
                        }

                        if (!foundScan)
                        {
                            throw new FormatException("Scan number could not be parsed.");
                        }
                    }
                }
            }

            return ConvertToChunks(index, offset);
        }

        private static async Task AddToIndex(List<Tuple<int,long>> index, int scanNumber, XmlReader reader)
        {
            // The element's content is the spectrum's byte offset. Reading it as content advances
            // the reader past the offset element.
            index.Add(new Tuple<int, long>(scanNumber, await XmlReaderUtility.ReadElementContentAsLongAsync(reader)));
        }

        /// <summary>
        /// Turns ordered (scan number, start offset) pairs into chunks, where each length runs up
        /// to the next entry's start and the last length runs up to end. Example: (1,100), (2,350),
        /// (3,900) with end 1500 give lengths 250, 550 and 600. The list must be non-empty and in
        /// file order, lengths must fit in an int, and a repeated scan number keeps its later
        /// chunk.
        /// </summary>
        private static Dictionary<int, Chunk> ConvertToChunks(List<Tuple<int,long>> indexs, long offset)
        {

            Dictionary<int, Chunk> chunks = new();

            for(var i = 0; i < indexs.Count - 1; i++)
            {
                chunks[indexs[i].Item1] = new Chunk(indexs[i].Item2, (int)(indexs[i + 1].Item2 - indexs[i].Item2));
            }
            chunks[indexs[^1].Item1] = new Chunk(indexs[^1].Item2, (int)(offset - indexs[^1].Item2));
            return chunks;

        }

        /// <summary>
        /// Maps each offset entry's idRef to its byte offset. Entries without an idRef are skipped,
        /// and a repeated idRef keeps its last offset.
        /// </summary>
        private static async Task<Dictionary<string, long>> ParseChromatogramIndex(XmlReader reader, CancellationToken token)
        {
            Dictionary<string, long> index = new();

            while (await reader.ReadAsync())
            {

                if (token.IsCancellationRequested) break;
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "index") break;

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "offset")
                {
                    string? idRef = reader.GetAttribute("idRef");

                    if (idRef != null)
                    {
                        index[idRef] = await XmlReaderUtility.ReadElementContentAsLongAsync(reader);
                    }
                }
            }

            return index;

        }

        #endregion
        #region Element Parsing
        private async Task<MzmlSpectrum> ParseSpectrum(XmlReader reader, bool includeAllData, int scanNumber, CancellationToken cancellationToken)
        {
            // includeAllData false passes an empty selection, which makes the general overload
            // stop at the data list after the metadata is read.
            var dataTypes = includeAllData ? GetAllDataTypes() : Array.Empty<DataArrayType>();
            return await ParseSpectrum(reader, scanNumber, _ => dataTypes, cancellationToken);
        }
        /// <summary>
        /// Builds a spectrum from the elements up to its end tag. The scan number comes from the
        /// caller's index key, not from the XML. Before returning it requires an MS level and a
        /// peak type and throws MissingMzmlElementException when either is missing.
        /// </summary>
        private async Task<MzmlSpectrum> ParseSpectrum(XmlReader reader, int scanNumber, Func<MzmlSpectrum, ICollection<DataArrayType>> dataTypesSelector, CancellationToken cancellationToken)
        {
            MzmlSpectrum spectrum = new MzmlSpectrum(scanNumber);

            while (await reader.ReadAsync())
            {

                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "spectrum") break;

                if (reader.NodeType == XmlNodeType.Element)
                {

                    if (reader.Name == "precursorList")
                    {
                        spectrum.Precursors.AddRange(await ParsePrecursorList(reader, cancellationToken));
                    }
                    else if (reader.Name == "binaryDataArrayList")
                    {

                        // The selector runs once, at the data list, after the metadata written
                        // before it has been parsed. GetFilteredMzmlSpectrumElements evaluates its
                        // filter here.
                        var dataArrayTypes = dataTypesSelector(spectrum);

                        // An empty selection ends parsing at the data list, so elements after the
                        // list are not read. The checks for level and peak type below still run.
                        if (!dataArrayTypes.Any())
                        {
                            break;
                        }

                        // When data is wanted, the centroid or profile cvParam must appear before
                        // binaryDataArrayList, because decoding depends on it.
                        if (spectrum.PeakDataType is null)
                        {
                            throw new MissingMzmlElementException("Spectrum data type.");
                        }

                        var dataArrays = (await ParseBinaryDataArrayList(reader, dataArrayTypes, cancellationToken).ToListAsync(cancellationToken)).ToList();

                        if (dataArrays.Any())
                        {
                            spectrum.DataArrays.AddRange(dataArrays);
                        }

                    }
                    else if (reader.Name == "scanWindowList")
                    {
                        // StartMz and EndMz span all windows together. Example: windows 400 to
                        // 1200 and 1000 to 2000 give 400 and 2000. An empty scanWindowList makes
                        // Min throw InvalidOperationException.
                        spectrum.MzRanges = await ParseScanWindows(reader, cancellationToken);
                        spectrum.StartMz = spectrum.MzRanges.Min(x => x.Min);
                        spectrum.EndMz = spectrum.MzRanges.Max(x => x.Max);
                    }
                    else if (reader.Name == "scan")
                    {
                        spectrum.DetectionType = ParseDetectionType(reader);
                    }
                    else if (reader.Name == "cvParam")
                    {

                        string? accession = reader.GetAttribute("accession");
                        string? value = reader.GetAttribute("value");

                        // This is a plain if, not part of the chain below, so the same cvParam is
                        // still tested against the other accessions. A later non-zero msLevel
                        // overrides the level set here.
                        if (accession == "MS:1000579") // MS1 spectrum
                        {
                            spectrum.Level = 1;
                        }

                        if (accession == _msLevelAccession)
                        {
                            // Convert.ToInt32 returns 0 for a null string, so an msLevel without a
                            // value leaves the level unchanged. Non-numeric text throws
                            // FormatException.
                            int level = Convert.ToInt32(value);
                            if (level != 0)
                            {
                                spectrum.Level = level;
                            }
                        }
                        else if (accession == "MS:1000016" && value is not null)
                        {
                            // This accession is the one the code treats as scan start time; its
                            // value is converted to minutes by ParseRetentionTime.
                            spectrum.RetentionTime = ParseRetentionTime(reader, value);
                        }
                        else if (accession == _centroidSpectrumAccession)
                        {
                            spectrum.PeakDataType = PeakDataType.Centroid;
                        }
                        else if (accession == _profileSpectrumAccession)
                        {
                            spectrum.PeakDataType = PeakDataType.Profile;
                        }
                        else if (accession == "MS:1000129" && value is not null)
                        {
                            // Only the presence of a value, even an empty one, is checked. The
                            // value itself is not read.
                            spectrum.IsNegativeMode = true;
                        }
                        
                    }

                }

            }
            // A level still at 0 means neither the MS1 accession nor a non-zero msLevel was seen.
            if (spectrum.Level == 0)
            {
                throw new MissingMzmlElementException("MS:1000579", "MS:1000580");
            }
            if (spectrum.PeakDataType is null)
            {
                throw new MissingMzmlElementException(_profileSpectrumAccession, _centroidSpectrumAccession);
            }

            return spectrum;
        }

        /// <summary>
        /// Parses the retention time - based on either minutes or seconds from the file.
        /// </summary>
        /// <param name="reader">The XmlReader currently being read from mzml file.</param>
        /// <param name="timeText">The text string to parse a number from to get the retention time.</param>
        /// <returns>The retention time of a spectrum.</returns>
        private double ParseRetentionTime(XmlReader reader, string timeText)
        {

            // Time value stored in mzml must be in seconds or minutes (UO controlled vocabulary)
            // https://www.ebi.ac.uk/ols/ontologies/uo/terms?short_form=UO_0000031
            // https://www.ebi.ac.uk/ols/ontologies/uo/terms?short_form=UO_0000010

            if (!double.TryParse(timeText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double retentionTime))
            {
                throw new FormatException("Retention time is in incorrect format.");
            }

            string? unitAccession = reader.GetAttribute("unitAccession");

            if (unitAccession is null)
            {
                // A time without a unit accession is taken to be in minutes already.
                return retentionTime;
            }

            switch (unitAccession)
            {
                case _minutesAccession:
                    return retentionTime;
                case _secondsAccession:
                    // Seconds are converted to minutes. Example: 90 seconds becomes 1.5.
                    return retentionTime / 60.0;
                default:
                    throw new NotSupportedException("Time unit is not supported.");
            }
        }

        private async Task<ITimeScanIntensityData?> ParseChromatogram(XmlReader reader, ChromatogramTraceType traceType, CancellationToken token)
        {
            ITimeScanIntensityData? binaryChromatogram = null;
            while (await reader.ReadAsync())
            {

                if (token.IsCancellationRequested) break;
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "chromatogram") break;

                // Only the first binaryDataArrayList inside the chromatogram is parsed. The loop
                // ends right after it.
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "binaryDataArrayList")
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "binaryDataArrayList")
                    {
                        binaryChromatogram = await ParseBinaryChromatogram(reader, traceType, token);
                        break;
                    }
                }
            }
            return binaryChromatogram;
        }

        private DetectionType ParseDetectionType(XmlReader reader)
        {

            string? instrumentConfigurationRef = reader.GetAttribute("instrumentConfigurationRef");

            if(instrumentConfigurationRef is not null)
            {
                // The characters after the first two of the reference are parsed as an int and
                // cast to the enum. Example: "IC3" becomes 3. A non-numeric remainder throws
                // FormatException.
                return (DetectionType)Convert.ToInt32(instrumentConfigurationRef.Substring(2));
            }

            // A scan with no instrumentConfigurationRef attribute gets DetectionType.Unknown.
            return DetectionType.Unknown;

        }

        /// <summary>
        /// Spectra can be collected in one or more scanwindows.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        private async Task<List<Range>> ParseScanWindows(XmlReader reader, CancellationToken token)
        {
            // Windows are returned in document order. A list with no scanWindow elements returns
            // empty, and the caller's Min then throws.
            var windows = new List<Range>();
            while (await reader.ReadAsync())
            {

                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "scanWindowList") break;

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "scanWindow")
                {
                    windows.Add(await ParseScanWindow(reader, token));
                }

            }
            return windows;

        }
        /// <summary>
        /// Each scanwindow has an upper and lower limit.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        private async Task<Range> ParseScanWindow(XmlReader reader, CancellationToken token)
        {
            double rangeLow = 0;
            double rangeHigh = 0;

            while (await reader.ReadAsync())
            {

                if (token.IsCancellationRequested) break;
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "scanWindow") break;

                if (reader.NodeType == XmlNodeType.Element 
                    && reader.Name == "cvParam")
                {

                    string? accession = reader.GetAttribute("accession");
                    string? value = reader.GetAttribute("value");

                    if (accession == _scanWindowLowerLimitAccession)
                    {
                        rangeLow = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    }
                    else if (accession == _scanWindowUpperLimitAccession)
                    {
                        rangeHigh = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    }

                }
            }

            return new Range(rangeLow, rangeHigh);

        }

        /// <summary>
        /// Reads every precursor up to the precursorList end tag. Each one is parsed in full by
        /// ParsePrecursor before the next starts.
        /// </summary>
        private async Task<List<MzmlPrecursor>> ParsePrecursorList(XmlReader reader, CancellationToken token)
        {
            List<MzmlPrecursor> precursors = new();
            while (await reader.ReadAsync())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "precursorList") break;
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "precursor")
                {
                    precursors.Add(await ParsePrecursor(reader, token));
                }
            }

            return precursors;

        }

        private async Task<MzmlPrecursor> ParsePrecursor(XmlReader reader, CancellationToken token)
        {

            string? spectrumRef = reader.GetAttribute("spectrumRef");

            MzmlPrecursor precursor = new MzmlPrecursor();

            if (spectrumRef != null)
            {
                // The scan number is the text after the last '='. Example: a reference ending in
                // "scan=17" gives 17. Without an '=', LastIndexOf returns -1 and the whole string
                // is parsed, which throws FormatException unless it is numeric.
                int scanNumber = Convert.ToInt32(spectrumRef.Substring(spectrumRef.LastIndexOf('=') + 1));
                precursor.ScanNumber = scanNumber;
            }

            while (await reader.ReadAsync())
            {

                if (token.IsCancellationRequested) break;
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "precursor") break;

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "cvParam")
                {
                    string? accession = reader.GetAttribute("accession");
                    string? value = reader.GetAttribute("value");

                    // Each accession fills one precursor field. When several fragmentation
                    // accessions appear, the last one read decides FragmentationMethodId.
                    if (accession == "MS:1000828")
                    {
                        precursor.IsolationWindowLowerOffset = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    }
                    else if (accession == "MS:1000829")
                    {
                        precursor.IsolationWindowUpperOffset = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    }
                    else if (accession == "MS:1000744")
                    {
                        precursor.TargetMz = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    }
                    else if (accession == "MS:1000041")
                    {
                        precursor.Charge = Convert.ToInt32(value);
                    }
                    else if (accession == "MS:1000042")
                    {
                        precursor.PeakIntensity = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    }
                    else if (accession == "MS:1000133")
                    {
                        precursor.FragmentationMethodId = "CID";
                    }
                    else if (accession == "MS:1000598")
                    {
                        precursor.FragmentationMethodId = "ETD";
                    }
                    else if (accession == "MS:1000250")
                    {
                        precursor.FragmentationMethodId = "ECD";
                    }
                    else if (accession == "MS:1000422")
                    {
                        precursor.FragmentationMethodId = "HCD";
                    }
                    else if (accession == "MS:1000045")
                    {
                        precursor.CollisionEnergy = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    }
                }
            }
            return precursor;
        }

        /// <summary>
        /// Unlike most loops here, cancellation throws OperationCanceledException instead of ending
        /// quietly. Arrays that were not selected or lack a type, encoding or data come back null
        /// and are left out.
        /// </summary>
        private async IAsyncEnumerable<MzmlDataArray> ParseBinaryDataArrayList(XmlReader reader, ICollection<DataArrayType> dataArrayTypes, [EnumeratorCancellation]CancellationToken token)
        {

            while (await reader.ReadAsync())
            {

                token.ThrowIfCancellationRequested();

                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "binaryDataArrayList") break;

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "binaryDataArray")
                {
                    if(await ParseBinaryDataArray(reader, dataArrayTypes, token) is MzmlDataArray dataArray)
                    {
                        yield return dataArray;
                    }
                }

            }
        }

        private async Task<MzmlDataArray?> ParseBinaryDataArray(XmlReader reader, ICollection<DataArrayType> dataArrayTypes, CancellationToken token)
        {

            DataArrayType? dataArrayType = null;
            BinaryDataType? binaryDataType = null;
            BinaryDataCompressionType compressionType = BinaryDataCompressionType.NoCompression;
            string? unitAccession = null;
            byte[]? data = null;

            while (await reader.ReadAsync())
            {

                if (token.IsCancellationRequested) break;
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "binaryDataArray") break;

                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "binary")
                    {
                        // Binary content is decoded only when the array's type is known and
                        // selected, so the type cvParam must come before the binary element.
                        // Otherwise data stays null and the array is dropped.
                        if (dataArrayType != null && dataArrayTypes.Contains(dataArrayType.Value))
                        {
                            // ReadElementContentAsStringAsync leaves the reader past the binary
                            // end tag, so the next ReadAsync continues with the following sibling
                            // or the binaryDataArray end.
                            data = Convert.FromBase64String(await reader.ReadElementContentAsStringAsync());
                        }
                    }
                    else if (reader.Name == "cvParam")
                    {

                        string? accession = reader.GetAttribute("accession");
                        // Every cvParam overwrites the unit, including with null when it has none,
                        // so only the last cvParam's unit is kept.
                        unitAccession = reader.GetAttribute("unitAccession");

                        if (accession == "MS:1000514")
                        {
                            dataArrayType = DataArrayType.Mz;
                        }
                        else if (accession == "MS:1000515")
                        {
                            dataArrayType = DataArrayType.Intensity;
                        }
                        else if (accession == "MS:1002529")
                        {
                            dataArrayType = DataArrayType.Resolution;
                        }
                        else if (accession == "MS:1002743")
                        {
                            dataArrayType = DataArrayType.SampledNoiseMz;
                        }
                        else if (accession == "MS:1002744")
                        {
                            dataArrayType = DataArrayType.SampledNoiseIntensity;
                        }
                        else if (accession == "MS:1002745")
                        {
                            dataArrayType = DataArrayType.SampledNoiseBaseline;
                        }
                        else if (accession == "MS:1000595")
                        {
                            dataArrayType = DataArrayType.Time;
                        }
                        else if (accession == "MS:1000521")
                        {
                            binaryDataType = BinaryDataType.Float32;
                        }
                        else if (accession == "MS:1000523")
                        {
                            binaryDataType = BinaryDataType.Float64;
                        }
                        else if (accession == "MS:1000574")
                        {
                            compressionType = BinaryDataCompressionType.Zlib;
                        }
                        else if (accession == "MS:1002312")
                        {
                            compressionType = BinaryDataCompressionType.NumpressLinear;
                        }
                        else if (accession == "MS:1002313")
                        {
                            compressionType = BinaryDataCompressionType.NumpressPic;
                        }
                        else if (accession == "MS:1002314")
                        {
                            compressionType = BinaryDataCompressionType.NumpressSlof;
                        }
                        else if (accession == "MS:1002746")
                        {
                            compressionType = BinaryDataCompressionType.ZlibNumpressLinear;
                        }
                        else if (accession == "MS:1002747")
                        {
                            compressionType = BinaryDataCompressionType.ZlibNumpressPic;
                        }
                        else if (accession == "MS:1002748")
                        {
                            compressionType = BinaryDataCompressionType.ZlibNumpressSlof;
                        }
                    }
                    else if (reader.Name == "userParam" && reader.GetAttribute("name") == "cyralixCustomType")
                    {
                        string? customType = reader.GetAttribute("value");
                        if (customType == "noise")
                        {
                            dataArrayType = DataArrayType.Noise;
                        }
                        else if (customType == "baseline")
                        {
                            dataArrayType = DataArrayType.Baseline;
                        }
                        else if (customType == "resolution")
                        {
                            dataArrayType = DataArrayType.Resolution;
                        }
                        else if (customType == "noise m/z")
                        {
                            dataArrayType = DataArrayType.SampledNoiseMz;
                        }
                        else if (customType == "noise baseline")
                        {
                            dataArrayType = DataArrayType.SampledNoiseBaseline;
                        }
                        else if (customType == "noise intensity")
                        {
                            dataArrayType = DataArrayType.SampledNoiseIntensity;
                        }
                    }
                }
            }

            // An array is returned only when its type, its numeric encoding and its decoded bytes
            // were all found.
            if (dataArrayType != null && binaryDataType != null && data is not null)
            {
                return new MzmlDataArray(dataArrayType.Value, binaryDataType.Value, compressionType, data, unitAccession);
            }

            return null;

        }

        private async Task<ITimeScanIntensityData> ParseBinaryChromatogram(XmlReader reader, ChromatogramTraceType traceType, CancellationToken token)
        {
            BinaryChromatogram binaryChromatogram = new(traceType);

            // Intensity and time are always decoded. m/z is added only for an MzRange trace.
            var dataTypes = traceType == ChromatogramTraceType.MzRange ? new[] { DataArrayType.Intensity, DataArrayType.Time, DataArrayType.Mz } : new[] { DataArrayType.Intensity, DataArrayType.Time };
            bool isInSeconds = false;

            while (await reader.ReadAsync())
            {

                if (token.IsCancellationRequested) break;
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "binaryDataArrayList") break;

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "binaryDataArray")
                {

                    var dataArray = await ParseBinaryDataArray(reader, dataTypes, token);
                    if (dataArray is not null)
                    {
                        // Any array carrying the seconds unit marks the time axis for conversion.
                        // A time array with any unit other than minutes, including none, throws
                        // NotSupportedException. Non-time arrays with other units pass.
                        if (dataArray.UnitAccession == _secondsAccession)
                        {
                            isInSeconds = true;
                        }
                        else if (dataArray.DataArrayType == DataArrayType.Time && dataArray.UnitAccession != _minutesAccession)
                        {
                            throw new NotSupportedException("Time unit not supported.");
                        }
                        binaryChromatogram.AddDataArray(dataArray.DataArrayType, dataArray.BinaryDataType, dataArray.Data, 0, dataArray.Compression);
                    }

                }

            }

            var chromatogram = BinaryChromatogramUtility.GetChromatogram(binaryChromatogram);

            // Times in seconds are divided by 60 and the scan numbers and intensities are kept.
            // Example: 120 seconds becomes 2.0.
            if (isInSeconds)
            {
                var times = chromatogram.GetTimes();
                double[] timesInMinutes = new double[times.Length];
                for (var i = 0; i < times.Length; i++)
                {
                    timesInMinutes[i] = times[i] / 60.0;
                }
                return new TimeScanIntensityData(timesInMinutes, chromatogram.GetScanNumbers(), chromatogram.GetIntensities(), chromatogram.TraceType);
            }

            return BinaryChromatogramUtility.GetChromatogram(binaryChromatogram);

        }

        #endregion

        #region Internal Classes
        /// <summary>
        /// Built up by ParseSpectrum while the XML is read. Data arrays are kept encoded, and
        /// GetSpectrum and the intensity helpers decode them again on every call.
        /// </summary>
        private class MzmlSpectrum : IScanInfo
        {

            public MzmlSpectrum(int scanNumber)
            {
                ScanNumber = scanNumber;
                Precursors = new List<IScanPrecursor>();
                DataArrays = new List<MzmlDataArray>();
            }

            /// <summary>
            /// mzML parsing fills none of these, so compensation voltage is always 0, source
            /// fragmentation energy is null, and ScanMode and Resolution keep their default values.
            /// </summary>
            public double CompensationVoltage => 0;

            public double? SourceFragmentationEnergy => null;

            public ScanMode ScanMode { get; }

            public double Resolution { get; }

            public int ScanNumber { get; }
            public int Level { get; set; }
            public double? RetentionTime { get; set; }
            public PeakDataType? PeakDataType { get; set; }

            /// <summary>
            /// ParseSpectrum throws before returning a spectrum without a peak type, so spectra
            /// from this reader always have one here.
            /// </summary>
            PeakDataType IScanInfo.PeakDataType => PeakDataType ?? throw new InvalidCastException("Peak data type is null.");

            public double? StartMz { get; set; }
            public double? EndMz { get; set; }
            public DetectionType DetectionType { get; set; }
            public ICollection<IScanPrecursor> Precursors { get; }
            public ICollection<MzmlDataArray> DataArrays { get; }
            public ICollection<Range>? MzRanges { get; set; }
            public bool IsNegativeMode { get; set; }

            /// <summary>
            /// Builds a binary spectrum from every stored array with the peak type and compression
            /// of each, then decodes it. Which arrays exist depends on the selection used during
            /// parsing.
            /// </summary>
            public IMzSpectrum GetSpectrum()
            {
                if (PeakDataType == null)
                {
                    throw new TopDownException("Peak data type not found.");
                }
                var binarySpectrum = new BinarySpectrum() { PeakDataType = (PeakDataType)PeakDataType };
                foreach (MzmlDataArray dataArray in DataArrays)
                {
                    binarySpectrum.AddDataArray(dataArray.DataArrayType, dataArray.BinaryDataType, dataArray.Data, 0, dataArray.Compression);
                }
                return BinarySpectrumUtility.GetSpectrum(binarySpectrum);
            }

            /// <summary>
            /// Sum of the decoded intensities, or 0.0 when the intensity array is empty.
            /// GetIntensities throws when the spectrum has no intensity array at all.
            /// </summary>
            public double GetTotalIonCurrent()
            {
                var intensities = GetIntensities();
                if (intensities.Length == 0) return 0.0;
                return intensities.Sum();
            }

            /// <summary>
            /// The largest decoded intensity, or 0.0 for an empty array, since Max throws on an
            /// empty sequence.
            /// </summary>
            public double GetBasePeak()
            {
                var intensities = GetIntensities();
                if (intensities.Length == 0) return 0.0;
                return intensities.Max();
            }

            /// <summary>
            /// Decodes the full spectrum and sums intensities whose m/z lies in the range. Example:
            /// range 500 to 501 with peaks at 499.9, 500.2, 500.8 and 501.3 adds the middle two and
            /// stops at 501.3. Stopping early depends on the m/z values being ascending.
            /// </summary>
            public double GetMzRangeIntensity(Range<double> mzRange)
            {
                var centroidSpectrum = GetSpectrum();

                var mzArray = centroidSpectrum.GetMz();
                var intensities = centroidSpectrum.GetIntensity();

                double intensity = 0;
                for (var i = 0; i < centroidSpectrum.Length; i++)
                {
                    var mz = mzArray[i];
                    if (mzRange.ContainsValue(mz))
                    {
                        intensity += intensities[i];
                    }
                    else if (mzRange.Maximum < mz) // data are ordered by m/z
                    {
                        break;
                    }
                }

                return intensity;
            }

            private double[] GetIntensities()
            {

                // SingleOrDefault throws InvalidOperationException when a spectrum has more than
                // one intensity array.
                var dataArray = DataArrays.SingleOrDefault(x => x.DataArrayType == DataArrayType.Intensity);

                if (dataArray is null)
                {
                    throw new TopDownException($"Intensities not found for scan {ScanNumber}");
                }

                var binarySpectrumDataArray = new BinarySpectrum();
                binarySpectrumDataArray.AddDataArray(dataArray.DataArrayType, dataArray.BinaryDataType, dataArray.Data, 0, dataArray.Compression);
                return BinarySpectrumUtility.ProcessArray(binarySpectrumDataArray.DataArrays.Single());

            }
        }
        /// <summary>
        /// Filled from cvParams by ParsePrecursor. Fields whose cvParams were absent keep their
        /// defaults.
        /// </summary>
        private class MzmlPrecursor : IScanPrecursor, IScanFilterPrecursor
        {
            public int ScanNumber { get; set; }
            public double TargetMz { get; set; }
            /// <summary>
            /// mzML parsing sets neither, so the monoisotopic m/z is always 0 and the reaction time
            /// is always null.
            /// </summary>
            public double MonoisotopicMz => 0;
            public double? ReactionTime => null;
            public int Charge { get; set; }
            public double PeakIntensity { get; set; }
            public double IsolationWindowLowerOffset { get; set; }
            public double IsolationWindowUpperOffset { get; set; }
            public string? FragmentationMethodId { get; set; }
            /// <summary>
            /// Read through the filter interface, a precursor with no recognized fragmentation
            /// accession throws instead of returning null.
            /// </summary>
            string IScanFilterPrecursor.FragmentationMethodId => FragmentationMethodId ?? throw new InvalidCastException("Fragmentation method ID is null.");

            public double? CollisionEnergy { get; set; }
        }
        /// <summary>
        /// Holds the base64-decoded bytes, still in their compressed and numeric encoding, together
        /// with the tags that BinarySpectrum and BinaryChromatogram need to decode them.
        /// </summary>
        private class MzmlDataArray
        {

            public MzmlDataArray(DataArrayType dataArrayType, BinaryDataType binaryDataType, BinaryDataCompressionType compression, byte[] data, string? unitAccession)
            {
                DataArrayType = dataArrayType;
                BinaryDataType = binaryDataType;
                Compression = compression;
                Data = data;
                UnitAccession = unitAccession;
            }

            public DataArrayType DataArrayType { get; }
            public BinaryDataType BinaryDataType { get; }
            public BinaryDataCompressionType Compression { get; }
            public byte[] Data { get; private set; }
            public string? UnitAccession { get; }

        }
        #endregion

        /// <summary>
        /// Reads each indexed scan's chunk from the bulk stream, one after another. Chunk lengths
        /// run from one start to the next, so back-to-back reads land on each spectrum's start when
        /// ascending scan number matches file order. Unindexed numbers are skipped without reading,
        /// since they own no bytes in the span.
        /// </summary>
        private async IAsyncEnumerable<Tuple<int, Stream>> SeparateStreamsAsync(Range<int> scanRange, Stream bulkStream)
        {
            for (var i = scanRange.Minimum; i <= scanRange.Maximum; i++)
            {
                if (_indices.SpectrumIndex.ContainsKey(i))
                {
                    Chunk c = _indices.SpectrumIndex[i];
                    var bytes = new byte[c.Length];
                    await bulkStream.ReadAsync(bytes, 0, bytes.Length);
                    yield return new Tuple<int, Stream>(i, new MemoryStream(bytes));
                }
            }
        }

        /// <summary>
        /// Cuts the bulk stream by the same rule as SeparateStreamsAsync, but collects every
        /// per-scan stream into a list before returning.
        /// </summary>
        private async Task<IList<Stream>> SeperateStreams(Range<int> scanRange, Stream bulkStream)
        {

            IList<Stream> streams = new List<Stream>();

            for (var i = scanRange.Minimum; i <= scanRange.Maximum; i++)
            {

                if (_indices.SpectrumIndex.ContainsKey(i))
                {
                    Chunk c = _indices.SpectrumIndex[i];
                    var bytes = new byte[c.Length];
                    await bulkStream.ReadAsync(bytes, 0, bytes.Length);
                    streams.Add(new MemoryStream(bytes));
                }

            }

            return streams;

        }
        /// <summary>
        /// Collects every filtered spectrum in the range as centroid data, centroiding profile
        /// scans on the way, then averages them. The averager must implement ICentroidAverager, or
        /// the cast throws InvalidCastException.
        /// </summary>
        public async Task<ICentroidSpectrum> AverageCentroid(Range<int> scanRange, IScanFilterRules filter, CancellationToken cancellationToken = default, IProgress<double> progress = null)
        {

            var spectralData = await GetFilteredSpectralData(scanRange, filter, PeakDataType.Centroid, cancellationToken).ToListAsync();

            return ((ICentroidAverager)_averager).Average(spectralData.Select(x => (ICentroidSpectrum)x.Item1).ToList());

        }
        /// <summary>
        /// Collects profile spectra only. A centroid scan in the range throws
        /// NoProfileSpectrumException before averaging, and the averager must implement
        /// IProfileAverager.
        /// </summary>
        public async Task<IProfileSpectrum> AverageProfile(Range<int> scanRange, IScanFilterRules filter, CancellationToken cancellationToken = default, IProgress<double> progress = null)
        {
            var spectralData = await GetFilteredSpectralData(scanRange, filter, PeakDataType.Profile, cancellationToken).ToListAsync();
            return ((IProfileAverager)_averager).Average(spectralData.Select(x => (IProfileSpectrum)x.Item1).ToList());
        }

        public async Task<IProfileSpectrum> AverageProfile(IEnumerable<int> scanIndexes, CancellationToken cancellationToken = default)
        {
            // The shared utility reads the listed scans through this reader and averages them with
            // the averager cast to IProfileAverager.
            return await InstrumentDataFileReaderUtility.AverageProfile(this, (IProfileAverager)_averager, scanIndexes, cancellationToken);
        }
        public async Task<ICentroidSpectrum> AverageCentroid(IEnumerable<int> scanIndexes, CancellationToken cancellationToken = default)
        {
            return await InstrumentDataFileReaderUtility.AverageCentroid(this, (ICentroidAverager)_averager, scanIndexes, cancellationToken);
        }

        public async Task<IProfileSpectrum> AverageProfile(IScanFilterRules scanFilter, CancellationToken cancellationToken = default)
        {
            // The averager is passed without a cast here, and the shared utility handles scan
            // selection by filter.
            return await InstrumentDataFileReaderUtility.AverageProfile(this, _averager, scanFilter, cancellationToken);
        }
        public async Task<ICentroidSpectrum> AverageCentroid(IScanFilterRules scanFilter, CancellationToken cancellationToken = default)
        {
            return await InstrumentDataFileReaderUtility.AverageCentroid(this, _averager, scanFilter, cancellationToken);
        }

        public async Task<IProfileSpectrum> AverageProfile(double rtStart, double rtEnd, CancellationToken cancellationToken = default)
        {
            // Selection by retention time in minutes, the unit this reader reports, is done by the
            // shared utility.
            return await InstrumentDataFileReaderUtility.AverageProfile(this, (IProfileAverager)_averager, rtStart, rtEnd, cancellationToken);
        }
        public async Task<ICentroidSpectrum> AverageCentroid(double rtStart, double rtEnd, CancellationToken cancellationToken = default)
        {
            return await InstrumentDataFileReaderUtility.AverageCentroid(this, (ICentroidAverager)_averager, rtStart, rtEnd, cancellationToken);
        }

        public Task<ICollection<IScanFilterRules>> GetScanFilters(ITolerance? precursorTolerance = null, ITolerance? otherTolerances = null, CancellationToken cancellationToken = default)
        {
            // Building scan filters is passed to the shared utility, with this reader as its data
            // source.
            return InstrumentDataFileReaderUtility.GetScanFilters(this, precursorTolerance, otherTolerances, cancellationToken);
        }

        public void Dispose()
        {
            // Releases the stream factory this instance holds. A clone and its source hold
            // separate factories, so each needs its own Dispose.
            _streamFactory.Dispose();
        }
    }
}
