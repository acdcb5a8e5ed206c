/*
 * Stores one binary data array of a spectrum. The raw bytes are kept alongside the element type,
 * array kind, compression type and element count that are needed to decode them. The class
 * implements IBinarySpectrumDataArray, so a row read back can stand in for the source array.
 */
using SQLite;
using TopDown.Database;
using TopDown.MassSpectrometry;

namespace TopDown.Dto
{
    [Table("SpectrumDataArray")]
    internal class SpectrumDataArrayDto : IBinarySpectrumDataArray
    {
        public static SpectrumDataArrayDto Wrap(int spectrumId, IBinarySpectrumDataArray array)
        {
            return new SpectrumDataArrayDto()
            {
                SpectrumId = spectrumId,
                Data = array.Data,
                BinaryDataType = array.BinaryDataType,
                DataArrayType = array.DataArrayType,
                CompressionType = array.CompressionType,
                ArrayLength = array.ArrayLength
            };
        }

        public int SpectrumId { get; set; }
        public byte[] Data { get; set; }
        public BinaryDataType BinaryDataType { get; set; }
        public DataArrayType DataArrayType { get; set; }

        /// <summary>
        /// The property is CompressionType, but it is stored in the Compression column.
        /// </summary>
        [Column("Compression")]
        public BinaryDataCompressionType CompressionType { get; set; }
        public int ArrayLength { get; set; }
    }
}
