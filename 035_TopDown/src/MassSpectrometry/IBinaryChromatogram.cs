/*
 * Declares a chromatogram as a trace kind plus its encoded data arrays.
 */
using System.Collections.Generic;

namespace TopDown.MassSpectrometry
{
    public interface IBinaryChromatogram
    {
        ChromatogramTraceType TraceType { get; }
        ICollection<IBinarySpectrumDataArray> DataArrays { get; }
    }
}
