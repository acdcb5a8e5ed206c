/*
 * Encodes a double array into bytes according to an mzML compression mode and attaches it to a
 * BinarySpectrum. The attached array is tagged with the matching compression type, so that readers
 * can reverse the encoding.
 */
using TopDown.MassSpectrometry;
using TopDown.Tools;

namespace TopDown.Cadmium.Database.I2MS
{
    public class SQLiteI2msUtilityMethods
    {
        public static void AddDataArray(double[] input, BinarySpectrum result, mzMLCompressionModes compressionMode, bool isMz, DataArrayType dataArrayType)
        {
            byte[] intermediate;
            // Not and Gzip both start from the raw bytes of the doubles. The Numpress modes encode
            // instead: m/z arrays use the accession paired with the linear type below, and other
            // arrays use the one paired with slof.
            if (compressionMode == mzMLCompressionModes.Not || compressionMode == mzMLCompressionModes.Gzip)
            {
                intermediate = TopDown.Tools.Utility.ConvertToByteArray(input);
            }
            else
            {
                if (isMz)
                {
                   intermediate = MSNumpress.encode("MS:1002312", input, input.Length);
                }
                else
                {
                   intermediate = MSNumpress.encode("MS:1002314", input, input.Length);
                }
            }

            // Zlib is applied to the Numpress bytes in MsNumpressZlib mode and to the raw bytes in
            // Gzip mode, which is why Gzip is tagged Zlib below.
            if (compressionMode == mzMLCompressionModes.MsNumpressZlib || compressionMode == mzMLCompressionModes.Gzip)
            {
                intermediate = CompressionUtility.CompressZlib(intermediate);
            }

            var compressionType = BinaryDataCompressionType.NoCompression;
            if (compressionMode == mzMLCompressionModes.Gzip)
            {
                compressionType = BinaryDataCompressionType.Zlib;
            }
            else if (compressionMode == mzMLCompressionModes.MsNumpress)
            {
                compressionType = isMz
                    ? BinaryDataCompressionType.NumpressLinear
                    : BinaryDataCompressionType.NumpressSlof;
            }
            else if (compressionMode == mzMLCompressionModes.MsNumpressZlib)
            {
                compressionType = isMz
                    ? BinaryDataCompressionType.ZlibNumpressLinear
                    : BinaryDataCompressionType.ZlibNumpressSlof;
            }

            // The length passed is the number of input values, not the byte count. The data type
            // is Float64 in every mode.
            result.AddDataArray(dataArrayType, BinaryDataType.Float64, intermediate, input.Length, compressionType);
        }
    }
}
