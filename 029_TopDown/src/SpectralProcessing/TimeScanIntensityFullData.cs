/*
 * Exposes a chromatogram's parallel time, scan and intensity arrays directly as properties, with
 * the scan array allowed to be null; GetFullData returns this same object.
 */
using System.Linq;
using TopDown;

namespace TopDown.SpectralProcessing
{
    public class TimeScanIntensityFullData : ITimeScanIntensityFullData
    {
        public TimeScanIntensityFullData(double[] times, int[] scans, double[] intensities, ChromatogramTraceType traceType)
        {
            Times = times;
            Scans = scans;
            Intensities = intensities;
            TraceType = traceType;
        }

        public double[] Times { get; }

        public int[]? Scans { get; }

        public double[] Intensities { get; }

        /// <summary>
        /// Indexes the arrays directly, so an empty chromatogram throws here instead of returning
        /// 0.
        /// </summary>
        public double FirstTime => Times[0];

        public double LastTime => Times[Length - 1];

        /// <summary>
        /// This is null when no scan array was given, and 0 when the array is empty.
        /// </summary>
        public int? FirstScanNumber => Scans?.FirstOrDefault();

        public int? LastScanNumber => Scans?.LastOrDefault();

        public int Length => Times.Length;

        public ChromatogramTraceType TraceType { get; }

        public ITimeScanIntensityFullData GetFullData() => this;

        public double[] GetIntensities() => Intensities;

        public int[]? GetScanNumbers() => Scans;

        public double[] GetTimes() => Times;
    }
}
