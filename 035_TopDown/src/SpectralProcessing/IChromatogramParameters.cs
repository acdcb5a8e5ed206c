/*
 * Declares the m/z ranges, trace kind and scan filter that define the chromatogram to build.
 */
using TopDown.MassSpectrometry;

namespace TopDown.SpectralProcessing
{
    public interface IChromatogramParameters
    {
        Range<double>[] MzRanges { get; }
        ChromatogramTraceType TraceType { get; }
        IScanFilterRules ScanFilter { get; }
    }
}
