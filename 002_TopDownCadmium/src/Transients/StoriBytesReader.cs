/*
 * Turns STORI transient bytes into TransientInfo scans, from either a FlatBuffer layout or a raw
 * binary layout paired with side data holding centroids and calibration. Both paths cut an
 * interleaved real/imaginary spectrum into one complex section per peak, locate each apex bin
 * inside its section, drop peaks through the optional MzFilter, and count created and dropped
 * peaks on the optional ThresholdAggregator. The FlatBuffer path also computes per-section noise
 * statistics and records apexes that fall inside neighbouring sections. The raw path matches peaks
 * to supplied centroids using the tolerance read at construction. Summary methods report m/z range
 * and peak counts.
 */
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Numerics;
using System.Runtime.CompilerServices;
using MathNet.Numerics.Statistics;
using thermofisher.schema.stori;
using TopDown.Interfaces;

namespace TopDown.Cadmium.Transients
{
    public class StoriBytesReader
    {
        public class Parameters: ParametersBase
        {
            [CadmiumParameter(Name = "Match Centroid Tolerance", Description = "The tolerance to use when matching centroids from STORI data and label data.", Type = typeof(string))]
            public static string MatchCentroidTolerance = nameof(MatchCentroidTolerance);
            
            public override void EnsureDefaultValues()
            {
                SetParameter(MatchCentroidTolerance, "10ppm", overwriteValue: true);
            }
        }
        
        /// <summary>
        /// Use this in place of the public construtor if you don't need the parameters for any other reason. This protects against errors if the constructor is changed in the future and something downstream is changed to not expect nulls.
        /// </summary>
        /// <param name="mzFilter"></param>
        /// <param name="aggregator"></param>
        public StoriBytesReader(MzFilter mzFilter = null, ThresholdAggregator aggregator = null) : this(null, mzFilter, aggregator) { }
        
        /// <summary>
        /// A null parameters argument is replaced by a default Parameters instance. The matching
        /// tolerance is read from it once here and is used only by the raw-format path.
        /// </summary>
        public StoriBytesReader(StoriBytesReader.Parameters parameters, MzFilter? mzFilter = null, ThresholdAggregator? aggregator = null)
        {
            _parameters = parameters ?? new StoriBytesReader.Parameters();
            _mzFilter = mzFilter;
            _aggregator = aggregator;
            _tolerance = (Tolerance)_parameters.GetTolerance(Parameters.MatchCentroidTolerance);
        }

        private readonly StoriBytesReader.Parameters _parameters;
        private readonly MzFilter? _mzFilter;
        private readonly ThresholdAggregator? _aggregator;
        private readonly Tolerance? _tolerance;

        /// <summary>
        /// Reads each *.stori file in the directory's top level in parallel, always as FlatBuffer
        /// bytes. Results land unordered in a ConcurrentBag, so they are sorted by ScanNumber
        /// before returning.
        /// </summary>
        public ICollection<TransientInfo> ProcessDirectory(DirectoryInfo directoryInfo, ParallelOptions po, CancellationToken token = default, IProgress<double>? progress = null)
        {
            var files = directoryInfo.GetFiles("*.stori");
            var info = new ConcurrentBag<TransientInfo>();
            int count = 0;
            Parallel.ForEach(files, po, (file, state) =>
            {
                // Break stops later iterations from starting, but this iteration still goes on to
                // read its file.
                if (token.IsCancellationRequested)
                    state.Break();
                info.Add(ReadFlatBuffer(file.FullName));
                if (progress != null)
                {
                    // Iterations run on several threads, so the count is raised atomically; after
                    // 3 of 12 files the report is 0.25, though reports from different threads may
                    // arrive out of order.
                    Interlocked.Increment(ref count);
                    progress.Report((double)count / files.Length);
                }
            });
            return info.OrderBy(x => x.ScanNumber).ToList();
        }
        
        /// <summary>
        /// Read the file and parse it.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public TransientInfo ReadFlatBuffer(string filePath)
        {
            return ReadFlatBuffer(File.ReadAllBytes(filePath));
        }
        
        /// <summary>
        /// Dispatches on the declared byte format. The raw path requests heights and noise
        /// regardless of the arguments and relies on the tolerance built in the constructor.
        /// </summary>
        public TransientInfo Read(IStoriBytesInfo info, bool needHeights = true, bool needNoise = true)
        {
            if (info.Format == StoriBytesFormat.FlatBuffer)
                return ReadFlatBuffer(info.GetBytes(), needHeights, needNoise);
            if (info.Format == StoriBytesFormat.EmbeddedRaw)
                return ProcessEmbeddedRaw(info.GetBytes(), info.GetRawAdditionalData(),
                    _tolerance!, true, true);
            else throw new Exception("Unknown stori byte format.");
        }

        /// <summary>
        /// Parses a flat buffer read into bytes.
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        private TransientInfo ReadFlatBuffer(byte[] bytes, bool needHeights = true, bool needNoise = true)
        {
            var model = thermofisher.schema.stori.Stori
                .GetRootAsStori(new Google.FlatBuffers.ByteBuffer(bytes));
            
            // Bind buffer data.
            var frequenciesKHz = model.GetFrequenciesKHzArray();
            var spectrum = model.GetSpectrumArray();
            var offsets = model.GetOffsetArray();
            var peakCount = model.FrequenciesKHzLength;
            // The padded size is the next power of two at or above the transient length: 3000
            // points give ceil(log2 3000) = 12 and so 4096, while exactly 4096 stays 4096.
            // Bandwidth is that size times the bin step, and the digitization rate converts it to
            // Hz; for example, 4096 × 0.5 kHz = 2048 kHz, or 2,048,000 Hz.
            var exponent = (int)Math.Ceiling(Math.Log(model.NumberTransientDatapoints, 2));
            var paddedSize = (int)Math.Pow(2, exponent);

            // compute scan properties
            var bandwidthKHz = paddedSize * model.DeltaFrequencyKHz;
            var digitizationRate = 1000 * bandwidthKHz;
            var mzValues = frequenciesKHz == null ? new float[0] : mz_from_khz(frequenciesKHz, model.B, model.C);
            var snrValues = model.GetSignalToNoiseRatioArray();
            // Reconstruct spectral chunks
            System.Numerics.Complex[][] sections = new System.Numerics.Complex[peakCount][];
            var sectionIndex = -1;
            var pointIndex = 0;

            // The spectrum stores each section's points as interleaved real and imaginary floats,
            // so 3 peaks with 16 points each need exactly 96 values. The product is taken in long
            // so it cannot overflow int, and a non-positive section length is rejected whenever
            // there are peaks.
            long expectedSpectrumLength = (long)peakCount * model.SpectrumChunkPerPeak * 2;
            if ((peakCount > 0 && model.SpectrumChunkPerPeak <= 0) || (spectrum?.Length ?? 0) != expectedSpectrumLength)
                throw new Exception("Spectrum size doesn't match peak count.");
            // Offsets and signal-to-noise values are indexed per peak below, so each array must
            // have at least one entry per peak.
            if ((offsets?.Length ?? 0) < peakCount || (snrValues?.Length ?? 0) < peakCount)
                throw new Exception("Offset or signal-to-noise count doesn't match peak count.");

            var sectionStride = model.SpectrumChunkPerPeak * 2;
            for (int i = 0; i < (spectrum?.Length ?? 0); i+=2)
            {
                // Every sectionStride floats starts a new section: with 16 points per peak the
                // stride is 32, so i = 0 opens section 0 and i = 32 opens section 1. Each step
                // takes one (real, imaginary) pair.
                if (i % sectionStride == 0)
                {
                    sectionIndex++;
                    pointIndex = 0;
                    sections[sectionIndex] = new System.Numerics.Complex[model.SpectrumChunkPerPeak];
                }
                sections[sectionIndex][pointIndex++] = new System.Numerics.Complex(spectrum[i], spectrum[i + 1]);
            }

            // Get heights
            double[]? heights = null;
            var apexIndices = new int[peakCount]; // Peak position index in chunk
            // Apex indices and heights are always computed because the overlap index below uses both.
            {
                heights = new double[peakCount];
                for (int i = 0; i < peakCount; i++)
                {
                    // The apex is the global bin nearest the peak frequency minus the section's
                    // starting bin. For example, 1000.2 kHz at 0.5 kHz per bin is bin 2000.4,
                    // which rounds to 2000; with offset 1990, the apex is index 10 of the section.
                    var bin = frequenciesKHz[i] / model.DeltaFrequencyKHz;
                    apexIndices[i] = (int)Math.Round(bin) - offsets[i];
                    if (apexIndices[i] < 0 || apexIndices[i] >= sections[i].Length)
                        throw new Exception("Peak apex lies outside its spectrum section.");
                    heights[i] = System.Numerics.Complex.Abs(sections[i][apexIndices[i]]);
                }
            }

            // Get noise
            double[]? noiseMedians = null;
            double[]? noiseMads = null;

            if (needNoise)
            {
                // The noise level of each section is the median of its point magnitudes;
                // magnitudes 1, 2, 3, 10 and 4 give 3.
                noiseMedians = new double[sections.Length];
                double[][] magnitudes = new double[sections.Length][];
                for (int i = 0; i < sections.Length; i++)
                {
                    magnitudes[i] = new double[sections[i].Length];
                    for (int j = 0; j < magnitudes[i].Length; j++)
                    {
                        magnitudes[i][j] = System.Numerics.Complex.Abs(sections[i][j]);
                    }
                    noiseMedians[i] = MathNet.Numerics.Statistics.Statistics.Median(magnitudes[i]);
                }

                // The spread is the median absolute deviation from that median: the same
                // magnitudes give deviations 2, 1, 0, 7 and 1, and so a MAD of 1. Both figures use
                // every point in the section, apex included.
                noiseMads = new double[sections.Length];
                for (int i = 0; i < sections.Length; i++)
                {
                    double[] deviations = new double[magnitudes[i].Length];
                    for (int j = 0; j < magnitudes[i].Length; j++)
                    {
                        deviations[j] = double.Abs(magnitudes[i][j] - noiseMedians[i]);
                    }

                    noiseMads[i] = MathNet.Numerics.Statistics.Statistics.Median(deviations);
                }
            }

            _aggregator?.Increment(ThresholdEvent.IonCreated, peakCount); // We don't know if the ion is valid yet, so we just count the number created
            
            #region New S7 algorithm
            // Create overlap index dictionary
            var overlaps = new Dictionary<int, List<Tuple<int, double>>>();
            // Each peak's apex bin is checked against the sections of neighbouring peaks in both
            // directions. A neighbour whose section covers that bin receives, under its own array
            // index, the apex position relative to its section start together with this peak's
            // height. For example, with 16 points per section, an apex at bin 2010 lies in a
            // section starting at 2000 (bins 2000 to 2015) and is recorded there as index 10.
            for (int i = 0; i < peakCount; i++)
            {
                int peakindex = offsets[i] + apexIndices[i];
                
                // Up
                for (int j = 1; i + j < peakCount; j++)
                {
                    var start_domain = offsets[i + j];
                    // The section span covers the points per section.
                    var end_domain = start_domain + model.SpectrumChunkPerPeak - 1;
                    // The scan stops at the first neighbour whose section does not cover the apex,
                    // so only an unbroken run of neighbours on each side is examined.
                    if (peakindex >= start_domain && peakindex <= end_domain)
                    {
                        // if peak within domain
                        int relative_index = peakindex - start_domain;
                        if (overlaps.ContainsKey(i + j))
                        {
                            overlaps[i + j].Add(new Tuple<int, double>(relative_index, heights[i]));
                        }
                        else
                        {
                            overlaps[i + j] = new List<Tuple<int, double>>() { new Tuple<int, double>(relative_index, heights[i]) };
                        }
                    }
                    else
                        break;
                }
                
                // Down
                for (int j = 1; i - j >= 0; j++)
                {
                    // This is the same test towards lower indices, storing entries under the lower
                    // neighbour's index.
                    var start_domain = offsets[i - j];
                    var end_domain = start_domain + model.SpectrumChunkPerPeak - 1;
                    if (peakindex >= start_domain && peakindex <= end_domain)
                    {
                        // if peak within domain
                        int relative_index = peakindex - start_domain;
                        if (overlaps.ContainsKey(i - j))
                        {
                            overlaps[i - j].Add(new Tuple<int, double>(relative_index, heights[i]));
                        }
                        else
                        {
                            overlaps[i - j] = new List<Tuple<int, double>>() { new Tuple<int, double>(relative_index, heights[i]) };
                        }
                    }
                    else
                        break;
                }
            }
            #endregion
            
            var peaks = new List<FTPeak>(peakCount);
            // Write to scan
            for (int i = 0; i < peakCount; i++)
            {
                var mz = mzValues[i];
                
                // Filtering happens after all per-peak arrays and overlaps were built, so overlap
                // entries on kept peaks can still carry heights of peaks that are dropped here.
                if (ExcludeMz(mz))
                {
                    _aggregator?.Increment(ThresholdEvent.MzFilter, 1);
                    continue;
                }
                
                // IonNumber is the one-based position in the unfiltered list, so the numbers keep
                // gaps where peaks were filtered out. Overlap entries are looked up by the
                // zero-based index i, which equals IonNumber - 1. Heights and noise read as 0 when
                // they are not requested.
                peaks.Add(new FTPeak()
                {
                    IonNumber = i + 1,
                    ApexY = needHeights ? heights![i] : 0,
                    NoiseMed = needNoise ? noiseMedians![i] : 0,
                    NoiseMad = needNoise ? noiseMads![i] : 0,
                    Mz = mz,
                    Hz = 1000*frequenciesKHz[i],
                    FTSection = new FTSection(sections[i], apexIndices[i]),
                    FTSectionOffset = offsets[i],
                    SNR = snrValues[i],
                    OtherPeaksInSection = overlaps.ContainsKey(i) ? overlaps[i] : null
                });
            }
            
            // UnfilteredPeakCount keeps the count from before the m/z filter, while Peaks holds
            // only the kept peaks.
            return new TransientInfo()
            {
                ScanNumber = (int)model.ScanNumber,
                TransientSize = model.NumberTransientDatapoints,
                PaddedTransientSize = paddedSize,
                DigitizationRate = digitizationRate,
                DeltaFrequencyKhz = model.DeltaFrequencyKHz,
                CalB = model.B,
                CalC = model.C,
                Peaks = peaks,
                UnfilteredPeakCount = peakCount
            };
        }

        /// <summary>
        /// Summaries dispatch on format like Read does: the raw path decodes the full scan, while
        /// the FlatBuffer path reads only the frequency array.
        /// </summary>
        public TransientSummary ReadSummary(IStoriBytesInfo info)
        {
            if (info.Format == StoriBytesFormat.FlatBuffer)
                return ReadFlatBufferSummary(info.GetBytes());
            else if (info.Format == StoriBytesFormat.EmbeddedRaw)
                return ReadEmbeddedSummary(info.GetBytes(), info.GetRawAdditionalData(), this._tolerance);
            else throw new Exception("Unknown stori byte format.");
        }

        private TransientSummary ReadFlatBufferSummary(byte[] bytes)
        {
            var model = thermofisher.schema.stori.Stori
                .GetRootAsStori(new Google.FlatBuffers.ByteBuffer(bytes));

            
            // Bind buffer data.
            var frequenciesKHz = model.GetFrequenciesKHzArray();
            // An absent or empty frequency array gives a summary with zero range and zero counts.
            if (frequenciesKHz == null || frequenciesKHz.Length == 0)
                return new TransientSummary(0, 0, 0, 0);
            
            // Without a filter, the m/z limits come from the first and last frequencies only, and
            // the comparison at the end puts the smaller one first.
            var min = mz_from_khz(frequenciesKHz[0], model.B, model.C);
            var max = mz_from_khz(frequenciesKHz[^1], model.B, model.C);
            int count = frequenciesKHz.Length;
            
            // With a filter, the limits are taken over every peak, including ones the filter
            // drops, while the count covers only kept peaks. For example, m/z 400, 500 and 900
            // with an exclude range around 900 give limits of 400 and 900 and a count of 2.
            if (_mzFilter != null)
            {
                // We need to subset because some peaks will be out of range
                var mz = mz_from_khz(frequenciesKHz, model.B, model.C);
                min = mz.Min();
                max = mz.Max();
                
                count = 0;
                for (int i = 0; i < mz.Length; i++)
                {
                    if (!ExcludeMz(mz[i]))
                        count++;
                }
            }
            if (min < max)
                return new TransientSummary(min, max, count, frequenciesKHz.Length);
            return new TransientSummary(max, min, count, frequenciesKHz.Length);
        }

        /// <summary>
        /// With an include filter, a value is dropped unless it lies in at least one range, so an
        /// include filter with no ranges drops everything. With an exclude filter, a value is
        /// dropped if it lies in any range. Without a filter, nothing is dropped.
        /// </summary>
        private bool ExcludeMz(double mz)
        {
            if (_mzFilter != null)
            {
                if (_mzFilter.IsIncludeFilter)
                {
                    bool fail = true;
                    foreach (var range in _mzFilter.Ranges)
                    {
                        if (range.IsInRange(mz))
                        {
                            fail = false;
                            break;
                        }
                    }
                    if (fail)
                        return true;
                }
                else
                {
                    foreach (var range in _mzFilter.Ranges)
                    {
                        if (range.IsInRange(mz))
                            return true;
                    }
                }
            }
            return false;
        }

        private float[] mz_from_khz(float[] centroidskhz, double calB, double calC)
        {
            var result = new float[centroidskhz.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = mz_from_khz(centroidskhz[i], calB, calC);
            }
            return result;
        }
        
        /// <summary>
        /// Calibration turns a frequency f into m/z as (B + C / f²) / f²; for example, f = 100, B =
        /// 1,000,000 and C = 0 give 1,000,000 / 10,000 = 100.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float mz_from_khz(float khz, double calB, double calC)
        {
            // Do this math as double to avoid skewing.
            var khz_squared = khz * khz;
            return (float)((calB + (calC / khz_squared)) / khz_squared);
        }

        #region Embedded processing

        private TransientInfo ProcessEmbeddedRaw(byte[] input, IStoriRawAdditionalData additionalData,
            Tolerance tolerance, bool needHeights = true, bool needNoise = true)
        {
            return GetCdmsFromData(input, additionalData, tolerance, needHeights, needNoise);
        }

        private TransientInfo GetCdmsFromData(byte[] cdmsData, IStoriRawAdditionalData additionalData,
            Tolerance tolerance, bool needHeights = true, bool needNoise = true)
        {
            // Anything shorter than the header is rejected before any field is read.
            if (cdmsData.Length < 20)
                throw new Exception("Invalid header.");

            // Decode the raw 20-byte header.
            int sec = BitConverter.ToInt32(cdmsData, 0);
            double DeltaFrequencyKHz = BitConverter.ToDouble(cdmsData, 4);
            int NumberTransientDatapoints = BitConverter.ToInt32(cdmsData, 12);
            int centroidsize = BitConverter.ToInt32(cdmsData, 16);

            // Derived parameters: the padded transient size (2^ceil(log2(n))) and the
            // digitization rate (Hz) = (DeltaFrequencyKHz * padded size) * 1000.
            var exponent = (int)Math.Ceiling(Math.Log(NumberTransientDatapoints, 2));
            var paddedSize = (int)Math.Pow(2, exponent);
            var bandwidthKHz = paddedSize * DeltaFrequencyKHz;
            var digitizationRate = 1000 * bandwidthKHz;

            if (centroidsize < 0 || sec < 0)
                throw new Exception("Negative element count or chunks per peak.");
            // Each peak needs at least 8 bytes (its frequency and its offset), so a larger count
            // cannot fit; this also bounds the products in the next check.
            if (centroidsize > cdmsData.Length / 8)
                throw new Exception("Expected size doesn't equal provided data.");
            // The length must match exactly: the header, one float frequency per peak, sec complex
            // points of two floats each per peak, then one int offset per peak. For example, 2
            // peaks with 16 points need 20 + 8 + 256 + 8 = 292 bytes. The terms are computed in
            // long so large counts cannot overflow.
            if (20L + centroidsize * 4L + (long)centroidsize * sec * 4L * 2L + centroidsize * 4L != cdmsData.Length)
                throw new Exception("Expected size doesn't equal provided data.");

            // Centroid frequencies (kHz), one per peak.
            float[] centroidsKHz = new float[centroidsize];
            var readOffset = 20;
            var size = centroidsize * 4;
            Buffer.BlockCopy(cdmsData, readOffset, centroidsKHz, 0, size);
            readOffset += size;

            // Complex FT section data: centroidsize peaks x sec datapoints x 2 (real, imag).
            size = centroidsize * sec * 4 * 2;
            float[] complexData = new float[centroidsize * sec * 2];
            Buffer.BlockCopy(cdmsData, readOffset, complexData, 0, size);
            Complex[][] ftdata = new Complex[centroidsize][];
            var offset = 0;
            // Sections are rebuilt from consecutive (real, imaginary) float pairs, sec points per
            // peak, in peak order.
            for (int i = 0; i < centroidsize; i++)
            {
                ftdata[i] = new Complex[sec];
                for (int j = 0; j < sec; j++)
                {
                    ftdata[i][j] = new Complex(complexData[offset], complexData[offset + 1]);
                    offset += 2;
                }
            }

            // Aligned section offsets, one per peak.
            int[] sectionOffsets = new int[centroidsize];
            readOffset += size;
            size = centroidsize * 4;
            Buffer.BlockCopy(cdmsData, readOffset, sectionOffsets, 0, size);

            // previousIndex is a cursor into CentroidPeaks that only moves forward across peaks,
            // apart from the single step back after a failed match.
            int previousIndex = -1;
            _aggregator?.Increment(ThresholdEvent.IonCreated, centroidsize); // We don't know if the ion is valid yet, so we just count the number created
            
            var peaks = new List<FTPeak>(centroidsize);
            for (int peakIndex = 0; peakIndex < centroidsize; peakIndex++)
            {
                double peakMz = mz_from_khz(centroidsKHz[peakIndex], additionalData.B, additionalData.C);

                // Stop once the centroid list is exhausted.
                if (previousIndex >= additionalData.CentroidPeaks.Count - 1)
                    break;

                // Each search advances one centroid at a time while the tolerance check returns a
                // negative value; zero is a match, and any other value ends the search. For
                // example, with centroids A and B, a peak that gives a negative result at A and a
                // positive one at B is unmatched. The cursor then returns to A, so the next peak's
                // search starts at B.
                int comp;
                do
                {
                    comp = tolerance.IsWithinTolerance(additionalData.CentroidPeaks[++previousIndex].Item1, peakMz);
                }
                while (comp < 0 && previousIndex < additionalData.CentroidPeaks.Count - 1);

                if (comp != 0)
                {
                    // No centroid matches this peak; step back so the next peak is compared
                    // against the same centroid.
                    previousIndex--;
                    _aggregator?.Increment(ThresholdEvent.RawPeakFilter, 1);
                    continue;
                }

                // A matched peak takes its m/z and signal-to-noise ratio from the centroid rather
                // than from the converted frequency; peakMz is used only for matching.
                var (mz, snr) = additionalData.CentroidPeaks[previousIndex];
                
                if (ExcludeMz(mz))
                {
                    _aggregator?.Increment(ThresholdEvent.MzFilter, 1);
                    continue;
                }

                // Locate the apex within the FT section: bin index = round(kHz / DeltaFrequencyKHz)
                // minus the aligned section start offset.
                var apexIndex = (int)Math.Round(centroidsKHz[peakIndex] / DeltaFrequencyKHz) - sectionOffsets[peakIndex];
                if (apexIndex < 0 || apexIndex >= ftdata[peakIndex].Length)
                    throw new Exception("Peak apex lies outside its spectrum section.");
                // ApexY is 0 when heights are not requested, but the apex index is still
                // validated.
                var apex = needHeights ? Complex.Abs(ftdata[peakIndex][apexIndex]) : 0;

                // Noise fields are 0 on this path whatever needNoise is, and OtherPeaksInSection
                // stays unset, unlike in the FlatBuffer path.
                peaks.Add(new FTPeak()
                {
                    IonNumber = peakIndex + 1,
                    ApexY = apex,
                    NoiseMed = needNoise ? 0 : 0,
                    NoiseMad = needNoise ? 0 : 0,
                    Mz = (float)mz,
                    Hz = 1000*centroidsKHz[peakIndex],
                    FTSection = new FTSection(ftdata[peakIndex], apexIndex),
                    FTSectionOffset = sectionOffsets[peakIndex],
                    SNR = snr
                });
            }
            
            // The scan number and injection time come from the side data, and
            // ContainsCorrectedMzValues marks that peak m/z values were taken from the supplied
            // centroids.
            return new TransientInfo()
            {
                ScanNumber = additionalData.ScanNumber,
                InjectionTimeInSeconds = additionalData.InjectionTimeSeconds,
                TransientSize = NumberTransientDatapoints,
                PaddedTransientSize = paddedSize,
                DigitizationRate = digitizationRate,
                DeltaFrequencyKhz = DeltaFrequencyKHz,
                CalB = additionalData.B,
                CalC = additionalData.C,
                Peaks = peaks,
                UnfilteredPeakCount = centroidsize,
                ContainsCorrectedMzValues = true
            };
        }

        /// <summary>
        /// Decodes the whole scan and takes the limits from the first and last kept peaks as
        /// listed, without the ordering step the FlatBuffer summary applies. An empty result gives
        /// limits of 0.
        /// </summary>
        private TransientSummary ReadEmbeddedSummary(byte[] input, IStoriRawAdditionalData additionalData, Tolerance tolerance)
        {
            var data = ProcessEmbeddedRaw(input, additionalData, tolerance);
            var min = (data.Peaks.Count > 0) ? data.Peaks[0].Mz : 0;
            var max = data.Peaks.Count > 0 ? data.Peaks[^1].Mz : 0;
            return new TransientSummary(min, max, data.Peaks.Count, data.UnfilteredPeakCount);
        }

        #endregion
        
    }
}
