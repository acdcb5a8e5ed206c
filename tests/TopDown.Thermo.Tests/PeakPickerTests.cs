using System;
using System.Linq;
using TopDown.SpectralProcessing;
using Xunit;

namespace TopDown.Thermo.Tests
{
    public class PeakPickerTests
    {
        /// <summary>
        /// A Gaussian elution (apex 1000 at 5 min, sigma 0.3 min) on a flat baseline of 10, one point every
        /// 0.1 min: one peak around the apex, its height and area taken from the trace slice.
        /// </summary>
        [Fact]
        public void GenesisPeakPicker_OnGaussianTrace_FindsOnePeakAroundTheApex()
        {
            var times = Enumerable.Range(0, 101).Select(i => i * 0.1).ToArray();
            var scans = Enumerable.Range(1, 101).ToArray();
            var intensities = times.Select(t => 10 + 1000 * Math.Exp(-0.5 * Math.Pow((t - 5) / 0.3, 2))).ToArray();
            var trace = new TimeScanIntensityData(times, scans, intensities, ChromatogramTraceType.TIC);

            var peaks = new GenesisPeakPicker().GetPeaks(trace);

            var peak = Assert.Single(peaks);
            Assert.InRange(peak.RetentionTimeStart, 0, 4.5);
            Assert.InRange(peak.RetentionTimeEnd, 5.5, 10);
            Assert.Equal(1010, peak.Height, 6);
            Assert.Equal(peak.PeakChromatogram.GetTrapezoidArea(), peak.Area);
            Assert.True(peak.SignalToNoise > 2);
        }
    }
}
