/*
 * A spectrum data array holding raw bytes together with their binary type, array role, compression
 * and element count.
 */
using TopDown.MassSpectrometry;

namespace TopDown.Cadmium.Database;

public interface II2msSpectrumDataArray : TopDown.MassSpectrometry.IBinarySpectrumDataArray
{
    byte[] Data { get; }
    BinaryDataType BinaryDataType { get; }
    DataArrayType DataArrayType { get; }
    BinaryDataCompressionType CompressionType { get; }
    int ArrayLength { get; }
}
