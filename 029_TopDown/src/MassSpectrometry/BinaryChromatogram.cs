/*
 * Collects the encoded data arrays of one chromatogram trace: AddDataArray wraps the bytes, data
 * kind, number format, compression and length in a BinarySpectrumDataArray, appends it to
 * DataArrays and returns it.
 */
using System.Collections.Generic;

namespace TopDown.MassSpectrometry;

public class BinaryChromatogram : IBinaryChromatogram
{
    public BinaryChromatogram(ChromatogramTraceType traceType)
    {
        TraceType = traceType;
        DataArrays = new List<IBinarySpectrumDataArray>();
    }

    public ChromatogramTraceType TraceType { get; }

    public ICollection<IBinarySpectrumDataArray> DataArrays { get; }

    public IBinarySpectrumDataArray AddDataArray(DataArrayType dataArrayType, BinaryDataType binaryDataType,
        byte[] data, int arrayLength = 0, BinaryDataCompressionType compression = BinaryDataCompressionType.NoCompression)
    {
        // The constructor takes the number format before the data kind, which is the reverse of
        // this method's parameter order.
        var dataArray = new BinarySpectrumDataArray(binaryDataType, dataArrayType, compression, data, arrayLength);
        DataArrays.Add(dataArray);
        return dataArray;
    }
}
