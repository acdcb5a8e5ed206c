/*
 * Holds a data array's bytes exactly as given. Compression only records how Data was encoded;
 * nothing here compresses or expands it. A reader must decompress according to Compression, then
 * read values according to BinaryDataType, as written by Spectrum.AddSpectrumData.
 */
using TopDown.MassSpectrometry;

namespace TopDown.InstrumentData
{
    /// <summary>
    /// One stored array of a spectrum (m/z or intensity values as bytes)
    /// </summary>
    public class SpectrumDataArray
    {
        public SpectrumDataArray()
        {
        }

        public SpectrumDataArray(DataArrayType dataArrayType, BinaryDataType binaryDataType, byte[] data, Compression compression)
        {
            DataArrayType = dataArrayType;
            BinaryDataType = binaryDataType;
            Data = data;
            Compression = compression;
        }

        public virtual byte[] Data { get; set; }

        public virtual BinaryDataType BinaryDataType { get; set; }

        public virtual DataArrayType DataArrayType { get; set; }

        public virtual Compression Compression { get; set; }
    }
}
