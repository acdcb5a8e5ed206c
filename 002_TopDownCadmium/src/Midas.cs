/*
 * Loads a transient recording and turns it into per-frequency traces. Open reads text header lines
 * of the form key: value until one containing "Data:". It reads the rest as 16-bit samples, drops
 * a requested number of leading samples and subtracts their mean. The result is kept as a float
 * buffer rented from a shared pool. The CIP calculators multiply each sample by the sine and
 * cosine of a chosen frequency's phase and keep a running sum, which CIP.Create then fits. The
 * batch methods chain m/z-to-frequency conversion, apex search, CIP calculation and file output,
 * enumerating lazily.
 */
using System.Buffers;
using System.Collections.Concurrent;
using System.IO;
using System.Numerics;
using System.Text;
using TopDown.MassSpectrometry;
using TopDown.SpectralProcessing;
using TopDown.Tools;
using TopDownProteomics.MassSpectrometry;
using FrequencySpectrum = TopDown.Cadmium.FrequencySpectrum;
using IProfileSpectrum = TopDown.MassSpectrometry.IProfileSpectrum;
using ProfileSpectrum = TopDown.MassSpectrometry.ProfileSpectrum;

namespace TopDown.Cadmium
{
    public class Midas
    {
        private IDictionary<string, string> _header;
        public string File { get; private set; }
        /// <summary>
        /// Holds the mean-subtracted samples kept after any skipped leading points; DataPointsCount
        /// is its length.
        /// </summary>
        public ArrayPoolHelper.Array<float> Data { get; }
        public int DataPointsCount => Data.Length;
        public int FullFourierTransformPointsCount { get; private set; }
        public double Bandwidth => Convert.ToDouble(_header["Bandwidth"]);
        public double SourceCoeff1 => Convert.ToDouble(_header["Source Coeff1"]);
        public double SourceCoeff2 => Convert.ToDouble(_header["Source Coeff2"]);
        public double Increment { get; private set; }
        /// <summary>
        /// Half the reciprocal bandwidth: a bandwidth of 500000 gives 1e-6 per sample.
        /// </summary>
        public double TimeStep => 1.0 / (2.0 * Bandwidth);
        public Complex[] Frequency { get; private set; }
        private double[] TimePoints { get; set; }

        /// <summary>
        /// A single pool shared by every instance; Open rents both the raw and the float buffers
        /// from it and hands the raw one back before returning.
        /// </summary>
        public static ArrayPoolHelper _arrayPoolHelper = new((int)Math.Pow(2, 25), 10);

        private Midas(IDictionary<string, string> header, ArrayPoolHelper.Array<float> data, Complex[] frequency, string file)
        {
            _header = header;
            Data = data;
            Frequency = frequency;
            File = file;
        }

        /// <summary>
        /// Opens the file with FileShare.ReadWrite, so it can be read while another process still
        /// holds it open for writing.
        /// </summary>
        public static Midas Open(string file, bool pad, bool zeroFill, int numberPointsToIgnore = 0)
        {
            var header = new Dictionary<string, string>();

            ArrayPoolHelper.Array<short> rawData;

            using (var binaryReader = new BinaryReader(System.IO.File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                // read entire header
                while (binaryReader.PeekChar() != -1)
                {
                    var line = ReadLine(binaryReader);

                    // The line containing Data: ends the header and is not stored; all bytes after
                    // it are read as samples.
                    if (line.Contains("Data:"))
                        break;

                    // Only the text before the first colon and between the first and second colon
                    // is kept, so a value containing ':' is cut short. Lines without a colon are
                    // ignored, and a repeated key makes Dictionary.Add throw.
                    var split = line.Split(':');

                    if (split.Length > 1)
                        header.Add(split[0].Trim(), split[1].Trim());
                }


                IList<short> rawDataTemp = new List<short>();

                // BinaryReader.ReadInt16 reads little-endian values until the stream ends; skipped
                // points are still read so later samples stay aligned to the count.
                long length = binaryReader.BaseStream.Length;
                int count = 0;
                while (binaryReader.BaseStream.Position < length)
                {
                    var value = binaryReader.ReadInt16();
                    if (count >= numberPointsToIgnore)
                    {
                        rawDataTemp.Add(value);
                    }
                    count++;
                }

                // The kept samples are first gathered in a list because their number is only known
                // after the whole stream has been read.
                rawData = _arrayPoolHelper.Rent<short>(rawDataTemp.Count);
                CopyToArray(rawDataTemp, rawData);
                
            }

            int numDataPoints = rawData.Length;

            // Subtracting the mean removes the constant offset: samples {2,4,6} have mean 4 and
            // become {-2,0,2}.
            float mean = rawData.Average(x => (float)x);

            // subtract the mean and convert to float
            var data = _arrayPoolHelper.Rent<float>(rawData.Length);
            for (int i = 0; i < rawData.Length; i++)
                data[i] = rawData[i] - mean;

            // The raw buffer returns to the pool once converted; only data outlives Open.
            rawData.Dispose();
            // While Frequency is null, FindApexFrequency returns its input unchanged and
            // GetFrequencySpectrum returns null.
            Complex[] frequency = null;

            return new Midas(header, data, frequency, file);
        }

        /// <summary>
        /// Copies from index 0 up to the source count; the destination needs at least that many
        /// slots, and any slots beyond are left as they were.
        /// </summary>
        private static void CopyToArray<T>(IList<T> source, T[] destination)
        {
            for (int i = 0; i < source.Count; i++)
                destination[i] = source[i];
        }
        private static void CopyToArray<T>(IList<T> source, ArrayPoolHelper.Array<T> destination)
        {
            for (int i = 0; i < source.Count; i++)
                destination[i] = source[i];
        }
        private static void CopyToArray<T>(ArrayPoolHelper.Array<T> source, ArrayPoolHelper.Array<T> destination)
        {
            for (int i = 0; i < source.Length; i++)
                destination[i] = source[i];
        }

        /// <summary>
        /// Clearing the lowest set bit leaves 0 only for a single set bit: 8 (1000b) &amp; 7
        /// (0111b) is 0, while 6 &amp; 5 is 4. Zero also returns true.
        /// </summary>
        public bool IsPowerofTwo(ulong x)
        {
            return (x & (x - 1)) == 0;
        }

        /// <summary>
        /// Reads one character at a time through the reader's encoding and treats \n, \r or \r\n as
        /// the line end; at end of stream it returns whatever was collected.
        /// </summary>
        private static string ReadLine(BinaryReader binaryReader)
        {
            StringBuilder builder = new StringBuilder();
            while (binaryReader.PeekChar() != -1)
            {
                char c = binaryReader.ReadChar();
                if (c == '\n')
                {
                    return builder.ToString();
                }
                if (c == '\r')
                {
                    if (binaryReader.PeekChar() == '\n')
                    {
                        binaryReader.ReadChar();
                    }
                    return builder.ToString();
                }
                builder.Append(c);
            }
            return builder.ToString();
        }

        private static double[] PadData(double[] data)
        {
            int numDataPoints = data.Length;
            double log2 = Math.Log(numDataPoints, 2);
            double[] data2 = new double[(int)Math.Pow(2, Math.Ceiling(log2))];
            Array.Copy(data, data2, numDataPoints);
            return data2;
        }

        private static double[] ZeroFill(double[] data)
        {
            double[] data2 = new double[data.Length * 2];
            Array.Copy(data, data2, data.Length);
            return data2;
        }

        /// <summary>
        /// Computes the target length as the next power of two when pad is set, then doubles it for
        /// zeroFill: 1000 points become 1024, then 2048. ArrayPool.Shared.Rent may hand back a
        /// longer, uncleared array. Only the first numDataPoints slots are copied, and the caller's
        /// reference is replaced by the new array.
        /// </summary>
        public static void PadAndZeroFill<T>(ref T[] data, bool pad, bool zeroFill)
        {
            int numDataPoints = data.Length;
            int length = numDataPoints;
            if (pad)
            {
                var log2 = Math.Log(numDataPoints, 2);
                length = (int)Math.Pow(2, Math.Ceiling(log2));
            }

            if (zeroFill)
            {
                length *= 2;
            }

            // data2 is new, bigger array
            T[] data2 = ArrayPool<T>.Shared.Rent(length);
            CopyToArray(data, data2);
            _arrayPoolHelper.Return(data);
            data = data2;
        }
        /// <summary>
        /// Uses the same length rule for pooled buffers; the old buffer is disposed after copying,
        /// so only the new handle written back through ref may be used.
        /// </summary>
        public static void PadAndZeroFill<T>(ref ArrayPoolHelper.Array<T> data, bool pad, bool zeroFill)
        {
            int numDataPoints = data.Length;
            int length = numDataPoints;
            if (pad)
            {
                var log2 = Math.Log(numDataPoints, 2);
                length = (int)Math.Pow(2, Math.Ceiling(log2));
            }

            if (zeroFill)
            {
                length *= 2;
            }

            // data2 is new, bigger array
            ArrayPoolHelper.Array<T> data2 = _arrayPoolHelper.Rent<T>(length);
            CopyToArray(data, data2);
            data.Dispose();
            data = data2;
        }


        /// <summary>
        /// Fits a parabola through the magnitudes at index - 1, index and index + 1, and returns
        /// the frequency of its vertex. derivative is the linear term and c2 the quadratic term, so
        /// the vertex sits at -derivative / (2·c2). Example: magnitudes 1, 3, 2 give derivative 0.5
        /// and c2 -1.5, so the offset is index + 0.167. The index needs a neighbour on each side.
        /// </summary>
        public double Centroid(int index)
        {
            double leftAbundance = Frequency[index - 1].Magnitude;
            double centerAbundance = Frequency[index].Magnitude;
            double rightAbundance = Frequency[index + 1].Magnitude;
            double derivative = (rightAbundance - leftAbundance) / 2;
            double c2 = leftAbundance - centerAbundance + derivative;
            double offset = -derivative / (2 * c2) + index;
            return IndexToFrequency(offset);
        }

        //original
        public CIP CalculateCIPPlotOld(double frequency, double? cipSampleInterval = null)
        {
            // Index 0 of time and cip stays 0, and sample 0 is never added. Each later point adds
            // sin(2πft)·x to the real part and cos(2πft)·x to the imaginary part, so cip[i] sums
            // samples 1..i. Example: with f·timeStep = 0.25, sample 1 adds x1 to the real part and
            // sample 2 adds sin(π)·x2 ≈ 0.
            var numDataPoints = DataPointsCount;
            var bandwidth = Bandwidth;
            var time = new double[numDataPoints];
            var cip = new Complex[numDataPoints];

            var timeStep = TimeStep;
            for (int i = 1; i < numDataPoints; i++)
            {
                var value = Data[i];
                var t = i * timeStep;
                var omega = 2 * frequency * t * Math.PI;
                time[i] = t;
                var real = Math.Sin(omega) * value + cip[i - 1].Real;
                var imaginary = Math.Cos(omega) * value + cip[i - 1].Imaginary;
                cip[i] = new Complex(real, imaginary);
            }

            // Keeps every indexInterval-th point from 0: 10 points at an interval of 3 steps give
            // ceil(10/3) = 4 points, at indices 0, 3, 6 and 9, so the last kept index stays below
            // numDataPoints.
            if (cipSampleInterval.HasValue)
            {
                var indexInterval = (int)Math.Floor(cipSampleInterval.Value / timeStep);
                int newCount = (int)Math.Ceiling(numDataPoints / (double)indexInterval);
                double[] time2 = new double[newCount];
                Complex[] cip2 = new Complex[newCount];
                for (int i = 0; i < newCount; i++)
                {
                    time2[i] = time[i * indexInterval];
                    cip2[i] = cip[i * indexInterval];
                }

                time = time2;
                cip = cip2;
            }


            return CIP.Create(time, cip);
        }

        //with angle add addition
        public CIP CalculateCIPPlot(double frequency, double? cipSampleInterval = null)
        {
            var numDataPoints = DataPointsCount;
            var bandwidth = Bandwidth;
            var time = new double[numDataPoints];
            var cip = new Complex[numDataPoints];

            var timeStep = TimeStep;
            // Builds the same sums as CalculateCIPPlotOld but advances the phase with
            // angle-addition identities instead of calling Sin and Cos per point. Despite their
            // names, cos holds the sine of the current phase and sin its cosine, starting from sin
            // 0 = 0 and cos 0 = 1. cosAngle and sinAngle hold the sine and cosine of one step.
            double angle = 2 * Math.PI * frequency * timeStep;
            double cos = Math.Sin(0.0);
            double sin = Math.Cos(0.0);
            double cosAngle = Math.Sin(angle);
            double sinAngle = Math.Cos(angle);
            for (int i = 1; i < numDataPoints; i++)
            {
                var value = Data[i];
                var t = i * timeStep;
                // cosSum = sin(θ)cos(a) + sin(a)cos(θ) = sin(θ + a) and sinSum = cos(θ)cos(a) −
                // sin(θ)sin(a) = cos(θ + a). So at i = 1 the real part gets sin(a)·x1, just as in
                // CalculateCIPPlotOld.
                double cosSum = cos * sinAngle + cosAngle * sin;
                double sinSum = sin * sinAngle - cos * cosAngle;
                time[i] = t;
                double real = cosSum * value + cip[i - 1].Real;
                double imaginary = sinSum * value + cip[i - 1].Imaginary;
                cip[i] = new Complex(real, imaginary);
                // for next iteration
                cos = cosSum;
                sin = sinSum;
            }

            if (cipSampleInterval.HasValue)
            {
                var indexInterval = (int)Math.Floor(cipSampleInterval.Value / timeStep);
                int newCount = (int)Math.Ceiling(numDataPoints / (double)indexInterval);
                double[] time2 = new double[newCount];
                Complex[] cip2 = new Complex[newCount];
                for (int i = 0; i < newCount; i++)
                {
                    time2[i] = time[i * indexInterval];
                    cip2[i] = cip[i * indexInterval];
                }

                time = time2;
                cip = cip2;
            }


            return CIP.Create(time, cip);
        }

        // loop unrolling
        public CIP CalculateCIPPlotLoopUnrolled(double frequency, double? cipSampleInterval = null)
        {
            var numDataPoints = DataPointsCount;
            var bandwidth = Bandwidth;
            // Consumes two samples per step, so time and cip hold about half as many points. Entry
            // cipIndex is the running sum through sample 2·cipIndex; samples 1 and 2 both land in
            // cip[1], and cip[0] stays 0.
            int d = 2;
            var time = new double[(numDataPoints + 1) / d];
            var cip = new Complex[(numDataPoints + 1) / d];

            var timeStep = TimeStep;
            double angle = 2 * Math.PI * frequency * timeStep;
            double cos = Math.Sin(0.0);
            double sin = Math.Cos(0.0);
            double cosAngle = Math.Sin(angle);
            double sinAngle = Math.Cos(angle);
            // These are sin(2a) and cos(2a) from the double-angle identities, keeping the same
            // swapped naming as CalculateCIPPlot.
            double cos2Angle = 2 * sinAngle * cosAngle;
            double sin2Angle = sinAngle * sinAngle - cosAngle * cosAngle;
            int cipIndex = 1;
            for (int i = 2; i < numDataPoints; i += d)
            {
                var t = i * timeStep;
                time[cipIndex] = t;
                // cos2 and sin2 move the phase from θ to θ + 2a for sample i. The bracketed terms
                // rebuild sin(θ + a) and cos(θ + a) for sample i − 1 without storing them.
                double cos2 = cos * sin2Angle + sin * cos2Angle;
                double sin2 = sin * sin2Angle - cos * cos2Angle;
                double real = cos2 * Data[i] + (cos * sinAngle + sin * cosAngle) * Data[i-1] + cip[cipIndex-1].Real;
                double imaginary = sin2 * Data[i] + (sin * sinAngle - cos * cosAngle) * Data[i - 1]  + cip[cipIndex - 1].Imaginary;
                cip[cipIndex] = new Complex(real, imaginary);
                cos = cos2;
                sin = sin2;
                cipIndex++;
            }

            if (cipSampleInterval.HasValue)
            {
                var indexInterval = (int)Math.Floor(cipSampleInterval.Value / timeStep);
                int newCount = (int)Math.Ceiling(time.Length / (double)indexInterval);
                double[] time2 = new double[newCount];
                Complex[] cip2 = new Complex[newCount];
                for (int i = 0; i < newCount; i++)
                {
                    time2[i] = time[i * indexInterval];
                    cip2[i] = cip[i * indexInterval];
                }

                time = time2;
                cip = cip2;
            }


            return CIP.Create(time, cip);
        }

        /// <summary>
        /// Climbs from the rounded index to the right while magnitudes do not fall, then does the
        /// same to the left, and keeps the higher of the two peaks. Example: magnitudes 2, 5, 4, 6,
        /// 3 starting at the 4 give a right peak of 6 and a left peak of 5, so the 6 is chosen. fit
        /// then refines that bin with Centroid.
        /// </summary>
        public double FindApexFrequency(double frequency, bool fit)
        {
            if (Frequency == null)
            {
                return frequency;
            }
            var index = FrequencyToIndex(frequency);

            var abundance = Frequency[index].Magnitude;
            var maxAbundance = abundance;
            var maxIndex = index;
            while (maxAbundance >= abundance)
            {
                abundance = maxAbundance;
                maxIndex++;
                maxAbundance = Frequency[maxIndex].Magnitude;
            }
            // The loop ends on the first strictly lower bin, so the peak is one step back; flat
            // runs are climbed through.
            var maxOffset = maxIndex - 1;
            abundance = Frequency[index].Magnitude;
            maxAbundance = abundance;
            maxIndex = index;
            while (maxAbundance >= abundance)
            {
                abundance = maxAbundance;
                maxIndex--;
                maxAbundance = Frequency[maxIndex].Magnitude;
            }

            // The left peak replaces the right one only when strictly higher, so ties go to the
            // right.
            if (abundance > Frequency[maxOffset].Magnitude)
            {
                maxOffset = maxIndex + 1;
            }

            if(!fit)
            {
                return IndexToFrequency(maxOffset);
            }
            var result = Centroid(maxOffset);

            return result;
        }

        public int FrequencyToIndex(double frequency)
        {
            var inc = Increment;
            // Math.Round defaults to banker's rounding, so a ratio of exactly 4.5 maps to index 4
            // and 5.5 to 6.
            return (int)Math.Round((frequency / inc));
        }

        public double FrequencyToIndexNoRound(double frequency)
        {
            return frequency / Increment;
        }
        /// <summary>
        /// Scales frequency down by 1000, then applies mz = c1/f² + c2/f⁴ with the two header
        /// coefficients.
        /// </summary>
        public double FrequencyToMz(double frequency)
        {
            var mh = SourceCoeff1;
            var c = SourceCoeff2;
            frequency /= 1000;
            return mh / Math.Pow(frequency, 2) + c / Math.Pow(frequency, 4);
        }

        public double IndexToFrequency(double index)
        {
            return Increment * index;
        }

        /// <summary>
        /// Inverts FrequencyToMz by taking the positive root of mz·u² − c1·u − c2 = 0 for u = f².
        /// Example: c1 = 1000, c2 = 0 and mz = 10 give u = 100 and f = 10, returned as 10000, which
        /// FrequencyToMz maps back to 10.
        /// </summary>
        public double MzToFrequency(double mz)
        {
            var mh = SourceCoeff1;
            var c = SourceCoeff2;

            var term1 = mh + Math.Sqrt(Math.Pow(mh, 2) + 4 * mz * c);
            var term2 = 2 * mz;

            return Math.Sqrt(term1 / term2) * 1000;
        }

        /// <summary>
        /// Nothing runs until the result is enumerated, and each CIP is computed only when its peak
        /// is reached. A null spectrum yields an empty sequence.
        /// </summary>
        public IEnumerable<CIPWithMetaData> CalculateAllCIPs(double freqMin, double freqMax, double? cipSampleInterval = null, double? signalToNoise = null)
        {
            Centroider centroider = new Centroider();
            var spectrum = GetFrequencySpectrum(freqMin, freqMax);
            if (spectrum == null)
                yield break;
            var frequencyPoints = spectrum.Frequency;
            var abundancePoints = spectrum.Value.Select(c => c.Magnitude).ToArray();
            //removing noise
            if (signalToNoise.HasValue)
            {
                //finding median
                var medianList = abundancePoints.OrderBy(d => d).ToList();
                // For an even count the median averages the two middle values: {1,3,5,7} gives 4.
                double median;
                if (medianList.Count % 2 == 0)
                {
                    var index = medianList.Count / 2;
                    median = (medianList[index] + medianList[index - 1]) / 2;
                }
                else
                {
                    median = medianList[medianList.Count / 2];
                }
                // Points under signalToNoise times the median are zeroed rather than removed, so
                // the frequency and abundance arrays keep equal length.
                for (int i = 0; i < abundancePoints.Length; i++)
                {
                    var sn = abundancePoints[i] / median;
                    if (sn < signalToNoise)
                    {
                        abundancePoints[i] = 0.0;
                    }
                }
            }

            // The profile is built on frequencies rather than m/z, so GetMz on the centroided
            // peaks yields frequencies that go straight into CalculateCIPPlot.
            IProfileSpectrum profileSpectrum = new ProfileSpectrum(frequencyPoints, abundancePoints, null);
            ICentroidSpectrum peaks = centroider.CalculateCentroidData(profileSpectrum);
            foreach (var freq in peaks.GetMz())
            {
                var cip = CalculateCIPPlot(freq, cipSampleInterval);
                yield return new CIPWithMetaData(cip, freq);
            }
        }

        public IEnumerable<CIPWithMetaData> CalculateAllCIPs(ICentroidSpectrumFullData spectrum, double? cipSampleInterval = null, double? signalToNoise = null)
        {
            // Absent optional arrays give 0 for every peak. Each m/z is converted to a frequency,
            // snapped to the nearest spectrum apex and refined by Centroid before its CIP is
            // built.
            for(int i = 0; i < spectrum.Length; i++)
            {
                var mz = spectrum.Mz[i];
                var intensity = spectrum.Intensity != null ? spectrum.Intensity[i] : 0;
                var noise = spectrum.Noise != null ? spectrum.Noise[i] : 0;
                var baseline = spectrum.Baseline != null ? spectrum.Baseline[i] : 0;
                var resolution = spectrum.Resolution != null ? spectrum.Resolution[i] : 0;
                var freq = MzToFrequency(mz);
                freq = FindApexFrequency(freq, true);
                var cip = CalculateCIPPlot(freq, cipSampleInterval);
                yield return new CIPWithMetaData(cip, freq, mz, intensity, noise, baseline, resolution);
            }
        }

        /// <summary>
        /// Each CIP gets intensity 1 and zero noise, baseline and resolution, as the input carries
        /// only m/z values.
        /// </summary>
        public IEnumerable<CIPWithMetaData> CalculateAllCIPs(double[] mzs, double? cipSampleInterval = null)
        {
            for (int i = 0; i < mzs.Length; i++)
            {
                Console.WriteLine($"Calculate CIPS: {Math.Round(100.0/mzs.Length,1)}/100");
                var mz = mzs[i];
                var freq = MzToFrequency(mz);
                freq = FindApexFrequency(freq, true);
                var cip = CalculateCIPPlot(freq, cipSampleInterval);
                yield return new CIPWithMetaData(cip, freq, mz, 1, 0, 0, 0);
            }
        }

        public void CalculateAndWriteCIPs(double freqMin, double freqMax, string outputFolder, double? cipSampleInterval = null, double? signalToNoise = null)
        {
            // Enumerating the lazy sequence drives all the work. Files are named by each
            // frequency's default string form, so peaks at the same frequency share one path.
            foreach (var cipWithMeta in CalculateAllCIPs(freqMin, freqMax, cipSampleInterval, signalToNoise))
            {
                var path = Path.Combine(outputFolder, $"{cipWithMeta.Frequency}.txt");
                CIPWithMetaData.WriteFile(cipWithMeta, path);
            }
        }

        public void CalculateAndWriteCIPs(ICentroidSpectrumFullData spectrum, string outputFolder, double? cipSampleInterval = null, double? signalToNoise = null)
        {
            foreach (var cipWithMeta in CalculateAllCIPs(spectrum, cipSampleInterval, signalToNoise))
            {
                var path = Path.Combine(outputFolder, $"{cipWithMeta.Frequency}.txt");
                CIPWithMetaData.WriteFile(cipWithMeta, path);
            }
        }
        public void CalculateAndWriteCIPsNoData(ICentroidSpectrumFullData spectrum, string outputFolder, double? cipSampleInterval = null, double? signalToNoise = null)
        {
            foreach (var cipWithMeta in CalculateAllCIPs(spectrum, cipSampleInterval, signalToNoise))
            {
                var path = Path.Combine(outputFolder, $"{cipWithMeta.Frequency}.txt");
                CIPWithMetaData.WriteFileNoData(cipWithMeta, path);
            }
        }

        public void CalculateAndWriteCIPsNoData(double[] mzs, string outputFolder, double? cipSampleInterval = null)
        {
            foreach (var cipWithMeta in CalculateAllCIPs(mzs, cipSampleInterval))
            {
                var path = Path.Combine(outputFolder, $"{cipWithMeta.Frequency}.txt");
                CIPWithMetaData.WriteFileNoData(cipWithMeta, path);
            }
        }

        /// <summary>
        /// Slices bins indexMin..indexMax inclusive and rebuilds each frequency from its index.
        /// With Increment 2, freqMin 10.6 and freqMax 14.2, the bins are 5..7 and the frequencies
        /// are 10, 12 and 14.
        /// </summary>
        public FrequencySpectrum GetFrequencySpectrum(double freqMin, double freqMax)
        {
            if (Frequency == null)
            {
                return null;
            }
            int indexMin = FrequencyToIndex(freqMin);
            int indexMax = FrequencyToIndex(freqMax);
            double[] frequency = new double[indexMax - indexMin + 1];
            Complex[] abundance = new Complex[indexMax - indexMin + 1];
            for (int i = indexMin; i <= indexMax; ++i)
            {
                int newIndex = i - indexMin;
                var newfreq = IndexToFrequency(i);
                frequency[newIndex] = newfreq;
                abundance[newIndex] = Frequency[i];
            }
            return new FrequencySpectrum(frequency, abundance, this);
        }

        public Transient GetTransient(double sampleRateSec /*time between points*/)
        {
            /* Down-sample the time points, such that there is one point every N seconds.
             */
            var mIndex = (int)Math.Floor(sampleRateSec / TimeStep);
            if (mIndex < 1)
                mIndex = 1;
            IList<double> time = new List<double>();
            IList<double> value = new List<double>();
            for (int i = 0; i < DataPointsCount; i += mIndex)
            {
                time.Add(i * TimeStep);
                value.Add(Data[i]);
            }

            return new Transient(time.ToArray(), value.ToArray(), this);
        }

    }
}
