/*
 * Holds a chromatogram as parallel time, scan-number and intensity arrays kept by reference. The
 * getters and GetFullData hand out those same arrays, so changes made through them show up here.
 */
using System.Linq;
using TopDown;

namespace TopDown.SpectralProcessing
{
    public class TimeScanIntensityData : ITimeScanIntensityData
    {
        private readonly double[] _times;
        private readonly int[] _scanNumbers;
        private readonly double[] _intensities;

        public TimeScanIntensityData(double[] times, int[] scanNumbers,
            double[] intensities, ChromatogramTraceType traceType)
        {
            _times = times;
            _scanNumbers = scanNumbers;
            _intensities = intensities;
            TraceType = traceType;
        }

        /// <summary>
        /// Returns 0 for an empty time array rather than throwing, unlike
        /// TimeScanIntensityFullData.
        /// </summary>
        public double FirstTime => _times.FirstOrDefault();

        public double LastTime => _times.LastOrDefault();

        /// <summary>
        /// This is null only when no scan array was given; an empty scan array yields 0.
        /// </summary>
        public int? FirstScanNumber => _scanNumbers?.FirstOrDefault();

        public int? LastScanNumber => _scanNumbers?.LastOrDefault();

        public int Length => _times.Length;

        public ChromatogramTraceType TraceType { get; }

        public double[] GetTimes() { return _times; }

        public double[] GetIntensities() { return _intensities; }

        public int[] GetScanNumbers() { return _scanNumbers; }

        public ITimeScanIntensityFullData GetFullData() =>
            new TimeScanIntensityFullData(_times, _scanNumbers, _intensities, TraceType);
    }
}
