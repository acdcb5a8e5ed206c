// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>A centroid (label) stream of a scan: parallel arrays, one entry per peak, sorted by mass.</summary>
    public class CentroidStream : ICentroidStreamAccess
    {
        public CentroidStream()
        {
            Masses = new double[0];
            Intensities = new double[0];
            Resolutions = new double[0];
            Baselines = new double[0];
            Noises = new double[0];
            Charges = new double[0];
            Flags = new PeakOptions[0];
            Coefficients = new double[0];
        }

        public int ScanNumber { get; set; }
        public int Length { get; set; }
        public double[] Masses { get; set; }
        public double[] Intensities { get; set; }
        public double[] Resolutions { get; set; }
        public double[] Baselines { get; set; }
        public double[] Noises { get; set; }
        public double[] Charges { get; set; }
        public PeakOptions[] Flags { get; set; }
        public double[] Coefficients { get; set; }
        public double BasePeakMass { get; private set; }
        public double BasePeakIntensity { get; private set; }
        public double BasePeakNoise { get; private set; }
        public double BasePeakResolution { get; private set; }

        /// <summary>Replaces all arrays by the values of the given peaks.</summary>
        public void SetLabelPeaks(LabelPeak[] peaks)
        {
            int n = peaks == null ? 0 : peaks.Length;
            Masses = new double[n];
            Intensities = new double[n];
            Resolutions = new double[n];
            Baselines = new double[n];
            Noises = new double[n];
            Charges = new double[n];
            Flags = new PeakOptions[n];
            for (int i = 0; i < n; i++)
            {
                var p = peaks[i] ?? new LabelPeak();
                Masses[i] = p.Mass;
                Intensities[i] = p.Intensity;
                Resolutions[i] = p.Resolution;
                Baselines[i] = p.Baseline;
                Noises[i] = p.Noise;
                Charges[i] = p.Charge;
                Flags[i] = p.Flag;
            }
            Length = n;
        }

        /// <summary>The peaks as label peak objects.</summary>
        public LabelPeak[] GetLabelPeaks()
        {
            var peaks = new LabelPeak[Length];
            for (int i = 0; i < Length; i++)
            {
                peaks[i] = new LabelPeak
                {
                    Mass = Masses[i],
                    Intensity = Intensities[i],
                    Resolution = At(Resolutions, i),
                    Baseline = At(Baselines, i),
                    Noise = At(Noises, i),
                    Charge = At(Charges, i),
                    Flag = Flags != null && i < Flags.Length ? Flags[i] : PeakOptions.None
                };
            }
            return peaks;
        }

        /// <summary>Finds the most intense peak and keeps its mass, intensity, noise and resolution.</summary>
        public void RefreshBaseDetails()
        {
            BasePeakMass = 0;
            BasePeakIntensity = 0;
            BasePeakNoise = 0;
            BasePeakResolution = 0;
            int best = -1;
            for (int i = 0; i < Length; i++)
            {
                if (best < 0 || Intensities[i] > Intensities[best]) best = i;
            }
            if (best >= 0)
            {
                BasePeakMass = Masses[best];
                BasePeakIntensity = Intensities[best];
                BasePeakNoise = At(Noises, best);
                BasePeakResolution = At(Resolutions, best);
            }
        }

        /// <summary>The peaks as a one-segment scan (positions = masses).</summary>
        public SegmentedScan ToSegmentedScan()
        {
            var scan = new SegmentedScan
            {
                ScanNumber = ScanNumber,
                Positions = Masses.Take(Length).ToArray(),
                Intensities = Intensities.Take(Length).ToArray(),
                Flags = Enumerable.Range(0, Length).Select(i => Flags != null && i < Flags.Length ? Flags[i] : PeakOptions.None).ToArray(),
                SegmentLengths = new[] { Length },
                Ranges = new[] { Length > 0 ? new Range(Masses[0], Masses[Length - 1]) : new Range() }
            };
            return scan;
        }

        public CentroidStream DeepClone()
        {
            var copy = new CentroidStream { ScanNumber = ScanNumber, Coefficients = (double[])(Coefficients ?? new double[0]).Clone() };
            copy.SetLabelPeaks(GetLabelPeaks());
            copy.RefreshBaseDetails();
            return copy;
        }

        private static double At(double[] values, int i)
        {
            return values != null && i < values.Length ? values[i] : 0;
        }
    }
}
