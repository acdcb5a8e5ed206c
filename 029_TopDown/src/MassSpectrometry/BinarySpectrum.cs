/*
 * Holds a spectrum's peak data type and its encoded data arrays; AddDataArray builds a
 * BinarySpectrumDataArray, appends it to DataArrays and returns it.
 */
using System.Collections.Generic;

namespace TopDown.MassSpectrometry;

public class BinarySpectrum : IBinarySpectrum
{
    public BinarySpectrum()
    {
        DataArrays = new List<IBinarySpectrumDataArray>();
    }

    public PeakDataType PeakDataType { get; set; }

    /// <summary>
    /// This has a setter, so AddDataArray appends to whatever collection is assigned when it is
    /// called, which need not be the list made in the constructor.
    /// </summary>
    public ICollection<IBinarySpectrumDataArray> DataArrays { get; set; }

    public IBinarySpectrumDataArray AddDataArray(DataArrayType dataArrayType, BinaryDataType binaryDataType,
        byte[] data, int arrayLength = 0, BinaryDataCompressionType compression = BinaryDataCompressionType.NoCompression)
    {
        var dataArray = new BinarySpectrumDataArray(binaryDataType, dataArrayType, compression, data, arrayLength);
        DataArrays.Add(dataArray);
        return dataArray;
    }
}
