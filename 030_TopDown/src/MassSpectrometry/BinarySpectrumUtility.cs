/*
 * Converts between binary mzML-style data arrays and in-memory spectra, in both directions.
 * GetSpectrum decodes each array through ProcessArray, which picks a decoder from the array's
 * compression type: raw, zlib, MS-Numpress, or zlib followed by Numpress. It then chooses a
 * spectrum class from the set of arrays it found. CreateBinarySpectrum goes the other way, handing
 * each array to AddDataArray, which encodes it and records the matching compression type so
 * ProcessArray can later reverse it.
 */
using System.IO;
using TopDown.Tools;
using ComponentAce.Compression.Libs.zlib;

namespace TopDown.MassSpectrometry
{
    public static class BinarySpectrumUtility
    {
        public static IMzSpectrum GetSpectrum(this IBinarySpectrum spectrum)
        {
            double[] mzArray = null;
            double[] intensityArray = null;
            double[] chargeArray = null;
            double[] signalNoiseArray = null;
            double[] resolutionArray = null;
            double[] sampledNoiseMzArray = null;
            double[] sampledNoiseIntensityArray = null;
            double[] sampledNoiseBaselines = null;
            // Arrays of the same type overwrite earlier ones, and arrays of unrecognised types are
            // skipped, so their data is dropped.
            foreach (var array in spectrum.DataArrays)
            {
                if (array.DataArrayType == DataArrayType.Mz)
                {
                    mzArray = ProcessArray(array);
                }
                else if (array.DataArrayType == DataArrayType.Intensity)
                {
                    intensityArray = ProcessArray(array);
                }
                else if (array.DataArrayType == DataArrayType.Charge)
                {
                    chargeArray = ProcessArray(array);
                }
                else if (array.DataArrayType == DataArrayType.SignalToNoise)
                {
                    signalNoiseArray = ProcessArray(array);
                }
                else if (array.DataArrayType == DataArrayType.Resolution)
                {
                    resolutionArray = ProcessArray(array);
                }
                else if (array.DataArrayType == DataArrayType.SampledNoiseMz)
                {
                    sampledNoiseMzArray = ProcessArray(array);
                }
                else if (array.DataArrayType == DataArrayType.SampledNoiseBaseline)
                {
                    sampledNoiseBaselines = ProcessArray(array);
                }
                else if (array.DataArrayType == DataArrayType.SampledNoiseIntensity)
                {
                    sampledNoiseIntensityArray = ProcessArray(array);
                }
            }

            ISampledNoise sampledNoise = null;

            // Sampled noise is attached only when all three noise arrays are present; if any one
            // is missing it stays null.
            if (sampledNoiseMzArray != null && sampledNoiseIntensityArray != null && sampledNoiseBaselines != null)
            {
                sampledNoise = new SampledNoise(sampledNoiseMzArray, sampledNoiseIntensityArray, sampledNoiseBaselines);
            }

            if (mzArray != null && intensityArray != null)
            {
                // Non-centroid data becomes a ProfileSpectrum below, which discards any charge,
                // signal-to-noise or resolution arrays.
                if (spectrum.PeakDataType == PeakDataType.Centroid)
                {
                    // Only a centroid with both charge and signal-to-noise arrays becomes a
                    // FullCentroidSpectrum. A missing resolution array is replaced by zeros of the
                    // m/z length, so 50 peaks give 50 zero resolutions.
                    if (chargeArray != null && signalNoiseArray != null)
                    {
                        resolutionArray ??= new double[mzArray.Length];
                        return new FullCentroidSpectrum(mzArray, intensityArray, chargeArray, signalNoiseArray,
                            resolutionArray, sampledNoise);
                    }

                    // Here resolutionArray may still be null.
                    return new CentroidSpectrum(mzArray, intensityArray, resolutionArray, sampledNoise);
                }

                return new ProfileSpectrum(mzArray, intensityArray, sampledNoise);
            }

            // Reached when the m/z or intensity array is missing, whatever other arrays were read.
            throw new TopDownException("Did not have enough arrays to create a spectrum.");
        }

        public static double[] ProcessArray(IBinarySpectrumDataArray array)
        {
            // Empty data returns an empty array before any decoder runs, whatever compression type
            // is declared.
            if (array.Data.Length == 0)
            {
                return new double[0];
            }

            if (array.CompressionType == BinaryDataCompressionType.NoCompression)
            {
                // Only the uncompressed and zlib branches honour BinaryDataType: Float32 values
                // are widened to double, and anything else is read as 64-bit doubles.
                if (array.BinaryDataType == BinaryDataType.Float32)
                {
                    return Utility.ConvertAll<float, double>(Utility.ConvertFromByteArray<float>(array.Data), input => input);
                }

                return Utility.ConvertFromByteArray<double>(array.Data);
            }

            if (array.CompressionType == BinaryDataCompressionType.Zlib)
            {
                if (array.BinaryDataType == BinaryDataType.Float32)
                {
                    return Utility.ConvertAll<float, double>(CompressionUtility.DecompressZlib<float>(array.Data), input => input);
                }

                return CompressionUtility.DecompressZlib<double>(array.Data);
            }

            if (array.CompressionType == BinaryDataCompressionType.NumpressLinear)
            {
                // The Numpress branches ignore BinaryDataType because the decoder yields doubles
                // directly; the third argument is the byte count of the encoded data.
                return MSNumpress.decode("MS:1002312", array.Data, array.Data.Length);
            }

            if (array.CompressionType == BinaryDataCompressionType.NumpressPic)
            {
                return MSNumpress.decode("MS:1002313", array.Data, array.Data.Length);
            }

            if (array.CompressionType == BinaryDataCompressionType.NumpressSlof)
            {
                return MSNumpress.decode("MS:1002314", array.Data, array.Data.Length);
            }

            if (array.CompressionType == BinaryDataCompressionType.ZlibNumpressLinear)
            {
                // Combined types are zlib-inflated first, then Numpress-decoded with the same
                // accession string as the plain variant of that type.
                return DecodeCombined(array, "MS:1002312");
            }

            if (array.CompressionType == BinaryDataCompressionType.ZlibNumpressSlof)
            {
                return DecodeCombined(array, "MS:1002314");
            }

            if (array.CompressionType == BinaryDataCompressionType.ZlibNumpressPic)
            {
                return DecodeCombined(array, "MS:1002313");
            }

            throw new TopDownException($"Cannot process compression type: {array.CompressionType}.");
        }

        private static double[] DecodeCombined(IBinarySpectrumDataArray array, string accession)
        {
            byte[] rawBytes;
            using (var ms = new MemoryStream())
            {
                // A ZOutputStream built without a compression level inflates whatever is written
                // to it, so copying the stored bytes through it leaves the decompressed Numpress
                // stream in ms.
                using (var gz = new ZOutputStream(ms))
                {
                    using (MemoryStream inStream = new MemoryStream(array.Data))
                    {
                        inStream.CopyTo(gz);
                        // finish flushes the inflater's pending output into ms; reading ms before
                        // this call could give a truncated stream.
                        gz.finish();
                        rawBytes = ms.ToArray();
                    }
                }
            }
            
            return MSNumpress.decode(accession, rawBytes, rawBytes.Length);
        }

        /// <summary>
        /// Defaults to plain Numpress encoding. m/z and intensity are always written, resolution
        /// only for a centroid spectrum that has one, and sampled noise only when present.
        /// </summary>
        public static IBinarySpectrum CreateBinarySpectrum(this IMzSpectrum spectrum, mzMLCompressionModes compressionMode = mzMLCompressionModes.MsNumpress)
        {
            double[] mz = spectrum.GetMz();
            double[] intensities = spectrum.GetIntensity();
            var result = new BinarySpectrum();
            AddDataArray(mz, result, compressionMode, true, DataArrayType.Mz);
            AddDataArray(intensities, result, compressionMode, false, DataArrayType.Intensity);
            if (spectrum is ICentroidSpectrum cent)
            {
                var resolutions = cent.GetResolution();
                if (resolutions != null)
                {
                    AddDataArray(resolutions, result, compressionMode, false, DataArrayType.Resolution);
                }
            }

            if (spectrum.SampledNoise != null)
            {
                // Noise arrays never use Numpress: any mode other than Not stores them as
                // zlib-compressed raw doubles.
                mzMLCompressionModes noiseCompressionMode =
                    compressionMode == mzMLCompressionModes.Not ? mzMLCompressionModes.Not : mzMLCompressionModes.Gzip;

                double[] noiseMz = spectrum.SampledNoise.GetMz();
                double[] noiseIntensities = spectrum.SampledNoise.GetIntensity();
                double[] baselines = spectrum.SampledNoise.GetBaseline();
                // The noise m/z array is flagged isMz, but under Not or Gzip that flag does not
                // change the encoding.
                AddDataArray(noiseMz, result, noiseCompressionMode, true, DataArrayType.SampledNoiseMz);
                AddDataArray(noiseIntensities, result, noiseCompressionMode, false, DataArrayType.SampledNoiseIntensity);
                AddDataArray(baselines, result, noiseCompressionMode, false, DataArrayType.SampledNoiseBaseline);
            }
            return result;
        }

        private static void AddDataArray(double[] input, BinarySpectrum result, mzMLCompressionModes compressionMode, bool isMz, DataArrayType dataArrayType)
        {
            byte[] resultArray;
            // Not and Gzip both start from raw 64-bit doubles. Other modes are Numpress-encoded:
            // linear for m/z and slof for all other values.
            if (compressionMode == mzMLCompressionModes.Not || compressionMode == mzMLCompressionModes.Gzip)
            {
                resultArray = Utility.ConvertToByteArray<double>(input);
            }
            else if (isMz)
            {
                resultArray = MSNumpress.encode("MS:1002312", input, input.Length);
            }
            else
            {
                resultArray = MSNumpress.encode("MS:1002314", input, input.Length);
            }

            // The zlib pass is layered on top of either encoding, which is why ProcessArray's
            // combined types inflate before Numpress-decoding.
            if (compressionMode == mzMLCompressionModes.MsNumpressZlib ||
                compressionMode == mzMLCompressionModes.Gzip)
            {
                resultArray = CompressionUtility.CompressZlib(resultArray);
            }

            // The declared type must match the steps above so ProcessArray picks the right
            // inverse; for example, MsNumpressZlib with isMz gives ZlibNumpressLinear.
            BinaryDataCompressionType type = BinaryDataCompressionType.NoCompression;
            if (compressionMode == mzMLCompressionModes.Gzip)
            {
                type = BinaryDataCompressionType.Zlib;
            } 
            else if (compressionMode == mzMLCompressionModes.MsNumpress)
            {
                type = isMz ? BinaryDataCompressionType.NumpressLinear : BinaryDataCompressionType.NumpressSlof;
            }
            else if (compressionMode == mzMLCompressionModes.MsNumpressZlib)
            {
                type = isMz ? BinaryDataCompressionType.ZlibNumpressLinear : BinaryDataCompressionType.ZlibNumpressSlof;
            }

            // Float64 is declared for every mode, and the length passed is the element count of
            // input, not its byte count.
            result.AddDataArray(dataArrayType, BinaryDataType.Float64, resultArray, input.Length, type);
        }
    }
}
