/*
 * Writes one transient's peaks to a STORI FlatBuffer file and builds a table of complex kernels,
 * one row per evenly spaced fractional time. WriteTransientInfo flattens the peaks with
 * GetPeakData into parallel arrays and writes each array as a vector through the generated Stori
 * helpers. It then builds the root table that refers to those vectors, finishes the buffer and
 * writes its bytes to disk. HeavySideMatrix.Build fills each row from a closed-form expression and
 * keeps rows either as Complex arrays or as converted Vector128 rows.
 */
using System.Numerics;
using Google.FlatBuffers;
using thermofisher.schema.stori;
using TopDown.Tools;

// ReSharper disable once CheckNamespace
namespace TopDown.Cadmium.Transients
{
    public class FlatBufferWriter
    {
        public void WriteTransientInfo(string fileName, TransientInfo transientInfo, string originalFileName,
            long scanNumber)
        {
            // The builder starts at 1 byte and grows as data is added.
            var builder = new FlatBufferBuilder(1);
            // In FlatBuffers, strings and vectors must be created before the table that points to
            // them. The name stored in the buffer is originalFileName, while fileName is only the
            // output path.
            var fileNameStringOffset = builder.CreateString(originalFileName);
            var deltaFrequencyKhz = transientInfo.DeltaFrequencyKhz;
            var peakData = GetPeakData(transientInfo);
            var frequenciesKHzArrayOffset = Stori.CreateFrequenciesKHzVectorBlock(builder, peakData.FreqKHzArray);
            var spectrumArrayOffset = Stori.CreateSpectrumVectorBlock(builder, peakData.SpectrumArray);
            var sectionOffsetArrayOffset = Stori.CreateOffsetVectorBlock(builder, peakData.SectionOffsetArray);
            var signalToNoiseRatioArrayOffset =
                Stori.CreateSignalToNoiseRatioVectorBlock(builder, peakData.SignalToNoiseRatioArray);

            // The arguments are positional and must follow the generated CreateStori parameter
            // order.
            var storiOffset = Stori.CreateStori(builder,
                fileNameStringOffset,
                scanNumber,
                (float)deltaFrequencyKhz,
                peakData.SpectrumChunkPerPeak,
                frequenciesKHzArrayOffset,
                spectrumArrayOffset,
                sectionOffsetArrayOffset,
                transientInfo.TransientSize,
                signalToNoiseRatioArrayOffset,
                transientInfo.CalB,
                transientInfo.CalC
            );

            // Finish has to come before reading the buffer. ToSizedArray copies only the bytes in
            // use, and WriteAllBytes replaces any existing file.
            builder.Finish(storiOffset.Value);
            File.WriteAllBytes(fileName, builder.DataBuffer.ToSizedArray());
        }
        
        private PeakData GetPeakData(TransientInfo transientInfo)
        {
            if (!transientInfo.Peaks.IsNotNullAndAny())
            {
                // There seems to be a requirement that
                // FlatSharp conforming data needs to
                // make sure that no Vectors are null. Be
                // sure to double check this if we
                // are going to change this function's
                // return values.
                return new PeakData([], 0, [], [], []);
            }

            IList<float>
                frequenciesKHzArray =
                    new List<float>(transientInfo.Peaks
                        .Count); // Determines the length of peaks arrays: frequenciesKHz, sectionOffsets, signalToNoiseRatios

            // The per-peak stride stored in the file comes from the first peak's section length,
            // while the loop below appends each peak's whole section.
            int spectrumChunkPerPeak = transientInfo.Peaks[0].FTSection.Section.Length;
            // Each complex value takes two floats, so 3 peaks with 4 values each reserve 24 slots.
            IList<float> spectrumArray = new List<float>(spectrumChunkPerPeak * 2 * transientInfo.Peaks.Count);
            IList<int> sectionOffsetArray = new List<int>(transientInfo.Peaks.Count);
            IList<float> signalToNoiseRatioArray = new List<float>(transientInfo.Peaks.Count);

            for (int i = 0; i < transientInfo.Peaks.Count; i++)
            {
                var peak = transientInfo.Peaks[i];
                var peakSection = peak.FTSection;
                // Converts Hz to kHz, so 123456 Hz is stored as 123.456.
                frequenciesKHzArray.Add(peak.Hz / 1000.0f);
                sectionOffsetArray.Add(peak.FTSectionOffset);
                signalToNoiseRatioArray.Add(peak.SNR);

                // Real and imaginary parts are interleaved per value. With 4 values per peak, peak
                // 1's value 2 has its real part at index (1·4 + 2)·2 = 12 and its imaginary part
                // at index 13.
                for (int chunkIndex = 0; chunkIndex < peakSection.Section.Length; chunkIndex++)
                {
                    var chunk = peakSection.Section[chunkIndex];
                    spectrumArray.Add((float)chunk.Real);
                    spectrumArray.Add((float)chunk.Imaginary);
                }
            }

            return new PeakData(frequenciesKHzArray.ToArray(), spectrumChunkPerPeak,
                spectrumArray.ToArray(),
                sectionOffsetArray.ToArray(),
                signalToNoiseRatioArray.ToArray());
        }

        /// <summary>
        /// Carries the flattened arrays from GetPeakData to WriteTransientInfo; the three per-peak
        /// arrays share the same length.
        /// </summary>
        private record PeakData
        {
            public PeakData(
                float[] freqKHzArray,
                int spectrumChunkPerPeak,
                float[] spectrumArray,
                int[] sectionOffsetArray,
                float[] signalToNoiseRatioArray)
            {
                FreqKHzArray = freqKHzArray;
                SpectrumChunkPerPeak = spectrumChunkPerPeak;
                SpectrumArray = spectrumArray;
                SectionOffsetArray = sectionOffsetArray;
                SignalToNoiseRatioArray = signalToNoiseRatioArray;
            }

            public float[] FreqKHzArray { get; }

            public int SpectrumChunkPerPeak { get; }

            public float[] SpectrumArray { get; }

            public int[] SectionOffsetArray { get; }

            public float[] SignalToNoiseRatioArray { get; }
        }
    }
    
    public class HeavySideMatrix
    {
        // A (targetStoriSize x ftChunkSize) matrix
        public Complex[][] Data { get; private set; }

        // A (targetStoriSize x (ftChukSize / 2)) matrix converted to floats
        public System.Runtime.Intrinsics.Vector128<float>[][] VectorData { get; private set; }
        
        public int FrequencyHalfWidth { get; private set; }
        
        public int TargetStoriSize { get; private set; }
        
        /// <summary>
        /// Only one of Data and VectorData is filled, depending on vectorize, and the other stays
        /// null. Row k uses the fractional time k/(targetStoriSize − 1).
        /// </summary>
        public static HeavySideMatrix Build(int targetStoriSize, int frequencyHalfWidth, bool vectorize)
        {
            Complex[][] data = null;
            System.Runtime.Intrinsics.Vector128<float>[][] vectorData = null;

            if (vectorize)
            {
                vectorData = new System.Runtime.Intrinsics.Vector128<float>[targetStoriSize][];
            }
            else
            {
                data = new Complex[targetStoriSize][];
            }
            
            // For targetStoriSize 5 the row times are 0, 0.25, 0.5, 0.75 and about 1.0. A size of
            // 1 gives an infinite step here, but it is never used because only row 0, at time 0,
            // is built.
            double delTstori = 1.0 / (targetStoriSize - 1);

            double ftCenterOffset = 0;
            
            for (int stori_samplenum = 0; stori_samplenum < targetStoriSize; stori_samplenum++)
            {
                var temp = heavyside_ft_truncated_fractional_t(ftCenterOffset, frequencyHalfWidth);

                if (vectorize)
                {
                    var converted = VectorUtility.ConvertToVectorPairs(temp.AsSpan());
                    vectorData[stori_samplenum] = converted;
                }
                else
                {
                    data[stori_samplenum] = temp;
                }

                // The time is accumulated by repeated addition, so later rows can drift slightly
                // from the exact k/(targetStoriSize − 1).
                ftCenterOffset += delTstori;
            }

            return new HeavySideMatrix
            {
                Data = data,
                VectorData = vectorData,
                TargetStoriSize = targetStoriSize,
                FrequencyHalfWidth = frequencyHalfWidth
            };
        }
        
        /// <summary>
        /// Returns 2·trlen + 1 values centred on index trlen. The centre holds t, each index trlen
        /// ± i holds t·sin(w)/w ∓ i·t·(1 − cos w)/w with w = 2π·t·i, and the two sides are
        /// conjugates. For t = 0.25 and trlen = 1 this gives roughly [0.159+0.159i, 0.25,
        /// 0.159−0.159i].
        /// </summary>
        static Complex[] heavyside_ft_truncated_fractional_t(double fract_t, int trlen)
        {
            // wthobs = 6.283185307179586*fract_t
            // length 2*trlen + 1
            if (fract_t == 0)
            {
                // At t = 0 the row is all zeros, and returning early avoids dividing by w = 0.
                return new Complex[2 * trlen + 1];
            }
            else
            {
                double wthobs = (2 * Math.PI) * fract_t;
                Complex[] result = new Complex[trlen * 2 + 1];
                result[trlen] = fract_t * Complex.One;

                for (int i = 1; i < trlen + 1; i++)
                {
                    var wthec = wthobs * i;
                    var cos_term = (1 - Math.Cos(wthec)) / wthec;
                    var sin_term = Math.Sin(wthec) / wthec;
                    var st = fract_t * sin_term;
                    var ct = fract_t * cos_term;
                    var hft = new Complex(st, -ct);
                    result[trlen + i] = hft;
                    // Mirroring with the conjugate makes the row Hermitian-symmetric about its
                    // centre.
                    result[trlen - i] = MathNet.Numerics.ComplexExtensions.Conjugate(hft);
                }

                return result;
            }
        }
    }
}
