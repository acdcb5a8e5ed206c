/*
 * Bundles a chromatogram request into a read-only object: a trace type, an optional array of m/z
 * ranges and a scan filter. Two constructors build a ScanFilterRules from an MS level (default 1),
 * two take a filter object directly, and MzRanges stays null unless given.
 */
using System;

namespace TopDown.SpectralProcessing
{
    public class ChromatogramParameters : IChromatogramParameters
    {
        public ChromatogramParameters(ChromatogramTraceType traceType, int msLevel = 1)
        {
            TraceType = traceType;
            ScanFilter = new ScanFilterRules(msLevel);
        }

        public ChromatogramParameters(Range<double>[] mzRanges, ChromatogramTraceType traceType, int msLevel = 1)
        {
            MzRanges = mzRanges;
            TraceType = traceType;
            ScanFilter = new ScanFilterRules(msLevel);
        }

        /// <summary>
        /// Unlike the MS-level overloads, this one stores the filter as passed, so ScanFilter is
        /// null when the argument is omitted.
        /// </summary>
        public ChromatogramParameters(ChromatogramTraceType traceType, IScanFilterRules scanFilter = null)
        {
            TraceType = traceType;
            ScanFilter = scanFilter;
        }

        public ChromatogramParameters(Range<double>[] mzRanges, ChromatogramTraceType traceType, IScanFilterRules scanFilter)
        {
            MzRanges = mzRanges;
            TraceType = traceType;
            ScanFilter = scanFilter;
        }

        public Range<double>[] MzRanges { get; }
        public ChromatogramTraceType TraceType { get; }
        public IScanFilterRules ScanFilter { get; }
    }
}
