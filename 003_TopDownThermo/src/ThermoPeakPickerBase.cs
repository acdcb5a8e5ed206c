using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.PeakDetect;
using TopDown.SpectralProcessing;
using TopDown.SpectralProcessing.PeakPicking;

namespace TopDown.Thermo
{
    /// <summary>
    /// The base class for peak pickers supplied by Thermo and PeakDetect.dll.
    /// </summary>
    public abstract class ThermoPeakPickerBase 
        : IPeakFinder
    {
        private readonly Integrator _integrator;

        /// <summary>
        /// Initializes a new instance of the <see cref="ThermoPeakPickerBase"/> class with a <see cref="Integrator"/>.
        /// </summary>
        /// <param name="integrator">The integrator object to pick peaks with.</param>
        public ThermoPeakPickerBase(Integrator integrator)
        {
            _integrator = integrator;
        }

        /// <summary>
        /// Picks the peaks for a given chromatogram. Applies that algorithm of the constructed peak picker.
        /// </summary>
        /// <param name="chromatogram">Data to pick the peaks from.</param>
        /// <returns>A collection of peaks inferred from the input data.</returns>
        public IList<IInferredChromatogamPeak> GetPeaks(ITimeScanIntensityData chromatogram)
        {
            var times = chromatogram.GetTimes();
            var intensities = chromatogram.GetIntensities();
            var scans = chromatogram.GetScanNumbers();
            var signal = scans != null
                ? Signal.FromTimeIntensityScan(times, intensities, scans)
                : Signal.FromTimeAndIntensity(times, intensities);

            // The integrator only finds peak bounds and signal to noise; area and height are
            // worked out again from our own data below.
            var peaks = _integrator.DetectPeaks(signal);

            return peaks.Select(x => ThermoInferredChromatogramPeak.Create(x, chromatogram)).ToList<IInferredChromatogamPeak>();
        }

        /// <summary>
        /// Describes a chromatogram peak picked by Thermo's algorithm.
        /// </summary>
        private class ThermoInferredChromatogramPeak 
            : IInferredChromatogamPeak
        {
            /// <summary>
            /// Takes the peak's left and right retention times and slices the full chromatogram
            /// between them.
            /// </summary>
            public static ThermoInferredChromatogramPeak Create(Peak peak, ITimeScanIntensityData fullChromatogram)
            {
                var retentionTimeStart = peak.Left.RetentionTime;
                var retentionTimeEnd = peak.Right.RetentionTime;
                var peakChromatogram = fullChromatogram.GetSlice(retentionTimeStart, retentionTimeEnd);

                // Area is the trapezoid sum over the slice; for points at times 1, 2 and 3 with
                // intensities 0, 10 and 0 it is 10.
                var area = peakChromatogram.GetTrapezoidArea();
                var height = peakChromatogram.GetApexHeight();

                var s2n = peak.SignalToNoise;

                return new ThermoInferredChromatogramPeak(peakChromatogram, retentionTimeStart, retentionTimeEnd, area, height, s2n);
            }

            private ThermoInferredChromatogramPeak(ITimeScanIntensityData peakChromatogram, double retentionTimeStart, double retentionTimeEnd, double area, double height, double signalToNoise)
            {
                // Throws when the slice is null, so PeakChromatogram is never null on a built
                // peak.
                PeakChromatogram = peakChromatogram ?? throw new ArgumentNullException(nameof(peakChromatogram));
                RetentionTimeStart = retentionTimeStart;
                RetentionTimeEnd = retentionTimeEnd;
                Area = area;
                Height = height;
                SignalToNoise = signalToNoise;
            }

            public ITimeScanIntensityData PeakChromatogram { get; }
            public double RetentionTimeStart { get; }
            public double RetentionTimeEnd { get; }
            public double Area { get; }
            public double Height { get; }
            public double SignalToNoise { get; }
        }
    }
}
