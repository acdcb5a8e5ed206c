/*
 * Carries one encoded spectrum data array, with its type, compression and element count, tied to a
 * spectrum id so it can be stored or decoded later.
 */
using TopDown.MassSpectrometry;

namespace TopDown.Cadmium.Database.I2MS
{
    public class I2msSpectrumDataArray : II2msSpectrumDataArray, IBinarySpectrumDataArray
    {
        public int SpectrumId { get; set; }
        public byte[] Data { get; set; }
        public BinaryDataType BinaryDataType { get; set; }
        public DataArrayType DataArrayType { get; set; }
        public BinaryDataCompressionType CompressionType { get; set; }
        public int ArrayLength { get; set; }


    }
}
