/*
 * Carries one encoded numeric array exactly as given to the constructor: the raw bytes, their
 * number format, data kind, compression and declared element count, all read-only afterwards.
 */
namespace TopDown.MassSpectrometry
{
    public class BinarySpectrumDataArray : IBinarySpectrumDataArray
    {
        public BinarySpectrumDataArray(BinaryDataType binaryDataType, DataArrayType dataArrayType,
            BinaryDataCompressionType compressionType, byte[] data, int arrayLength)
        {
            // The byte array is kept by reference, not copied, and ArrayLength is not checked
            // against its size.
            Data = data;
            BinaryDataType = binaryDataType;
            DataArrayType = dataArrayType;
            CompressionType = compressionType;
            ArrayLength = arrayLength;
        }

        public BinaryDataType BinaryDataType { get; }

        public DataArrayType DataArrayType { get; }

        public BinaryDataCompressionType CompressionType { get; }

        public byte[] Data { get; }

        public int ArrayLength { get; }
    }
}
