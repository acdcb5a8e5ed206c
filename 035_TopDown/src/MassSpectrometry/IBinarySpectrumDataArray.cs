/*
 * Describes one encoded data array through its element type, meaning, compression, element count
 * and raw bytes.
 */
namespace TopDown.MassSpectrometry
{
    public interface IBinarySpectrumDataArray
    {
        BinaryDataType BinaryDataType { get; }
        DataArrayType DataArrayType { get; }
        BinaryDataCompressionType CompressionType { get; }
        int ArrayLength { get; }
        byte[] Data { get; }
    }
}
