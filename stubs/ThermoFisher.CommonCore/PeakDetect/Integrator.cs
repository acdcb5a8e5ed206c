// Stand-in for the instrument vendor's data SDK (PeakDetect): the common peak integrator, written from its callers.
using System;
using System.Collections.Generic;

namespace ThermoFisher.CommonCore.PeakDetect
{
    /// <summary>
    /// Finds peaks in a trace: optional baseline (moving minimum, then smoothed), noise from the median of
    /// point-to-point steps, apexes above the signal-to-noise limit, boundaries at the valleys or where the
    /// signal meets the baseline, a half-height width fit and the area above the baseline.
    /// </summary>
    public abstract class Integrator
    {
        protected Integrator()
        {
            SignalToNoiseLimit = 3.0;
            MaximumNumberOfPeaksToDetect = 0;
        }

        public double SignalToNoiseLimit { get; set; }

        /// <summary>Zero or less means no limit; otherwise the highest peaks are kept.</summary>
        public int MaximumNumberOfPeaksToDetect { get; set; }

        /// <summary>Drops peaks made of fewer than three points (broad protein peaks are wanted).</summary>
        public bool BiasToProtein { get; set; }

        /// <summary>Merges neighbouring peaks whose shared valley is above half the smaller apex.</summary>
        public bool MergeOverlappingPeaks { get; set; }

        /// <summary>With MergeOverlappingPeaks, merges every pair of touching peaks.</summary>
        public bool UseFullMerge { get; set; }

        /// <summary>Boundary walks slide over bumps smaller than the noise.</summary>
        public bool UseSlideFactor { get; set; }

        public void SetSignalToNoiseLimit(double limit)
        {
            SignalToNoiseLimit = limit;
        }

        public virtual ItemCollection<Peak> DetectPeaks(Signal signal)
        {
            return Detect(signal, true);
        }

        public ItemCollection<Peak> DetectPeaksWithoutBaselineCorrection(Signal signal)
        {
            return Detect(signal, false);
        }

        protected ItemCollection<Peak> Detect(Signal signal, bool baselineCorrect)
        {
            ItemCollection<Peak> peaks = new ItemCollection<Peak>();
            if (signal == null) throw new ArgumentNullException("signal");
            double[] t = signal.GetTime();
            double[] y = signal.GetIntensity();
            int n = Math.Min(t.Length, y.Length);
            if (n < 3) return peaks;

            double[] baseline = baselineCorrect ? EstimateBaseline(y, n) : new double[n];
            double[] r = new double[n];
            double max = 0;
            for (int i = 0; i < n; i++)
            {
                r[i] = y[i] - baseline[i];
                max = Math.Max(max, r[i]);
            }
            if (max <= 0) return peaks;
            double noise = EstimateNoise(r, n, max);
            double slide = UseSlideFactor ? noise : 0.0;

            for (int i = 1; i < n - 1; i++)
            {
                // An apex is higher than the point before and not lower than the point after (the first
                // point of a plateau).
                if (!(r[i] > r[i - 1] && r[i] >= r[i + 1])) continue;
                if (r[i] <= 0 || r[i] / noise < SignalToNoiseLimit) continue;
                int right = i;
                while (right + 1 < n && r[right + 1] == r[i]) right++;
                if (right + 1 < n && r[right + 1] > r[i]) continue; // a shoulder step, not an apex
                int apex = i;

                int left = WalkDown(r, apex, -1, slide);
                right = WalkDown(r, right, +1, slide);
                if (BiasToProtein && right - left + 1 < 3) continue;

                peaks.Add(MakePeak(t, y, baseline, r, left, apex, right, noise, signal.Scans));
                i = Math.Max(i, apex);
            }

            if (MergeOverlappingPeaks) Merge(peaks);

            if (MaximumNumberOfPeaksToDetect > 0 && peaks.Count > MaximumNumberOfPeaksToDetect)
            {
                peaks.Sort((a, b) => b.Apex.HeightAboveBaseline.CompareTo(a.Apex.HeightAboveBaseline));
                peaks.RemoveRange(MaximumNumberOfPeaksToDetect, peaks.Count - MaximumNumberOfPeaksToDetect);
                peaks.Sort((a, b) => a.Apex.RetentionTime.CompareTo(b.Apex.RetentionTime));
            }
            return peaks;
        }

        private static int WalkDown(double[] r, int start, int step, double slide)
        {
            int n = r.Length;
            int best = start;
            int j = start;
            while (j + step >= 0 && j + step < n)
            {
                int k = j + step;
                if (r[best] <= 0) break;
                // Stop where the trace rises again by more than the slide allowance.
                if (r[k] > r[best] + slide) break;
                if (r[k] > r[j] && slide <= 0) break;
                j = k;
                if (r[j] < r[best]) best = j;
            }
            return best;
        }

        private static Peak MakePeak(double[] t, double[] y, double[] baseline, double[] r, int left, int apex, int right, double noise, int[] scans)
        {
            Peak peak = new Peak();
            peak.Left = Point(t, y, baseline, left, scans);
            peak.Apex = Point(t, y, baseline, apex, scans);
            peak.Right = Point(t, y, baseline, right, scans);

            double half = r[apex] / 2.0;
            double tl = t[left], tr = t[right];
            for (int j = apex; j > left; j--)
            {
                if (r[j - 1] <= half)
                {
                    tl = Interpolate(t[j - 1], r[j - 1], t[j], r[j], half);
                    break;
                }
            }
            for (int j = apex; j < right; j++)
            {
                if (r[j + 1] <= half)
                {
                    tr = Interpolate(t[j], r[j], t[j + 1], r[j + 1], half);
                    break;
                }
            }
            double hwl = Math.Max(t[apex] - tl, 0);
            double hwr = Math.Max(tr - t[apex], 0);
            peak.FittedFunction = 0;
            // FWHM = 2.3548 sigma for a Gaussian.
            peak.FittedWidth = (hwl + hwr) / 2.3548;
            peak.FittedAsymmetry = hwl > 0 ? hwr / hwl : 1.0;

            double area = 0;
            for (int j = left; j < right; j++)
            {
                area += 0.5 * (Math.Max(r[j], 0) + Math.Max(r[j + 1], 0)) * (t[j + 1] - t[j]);
            }
            peak.Area = area;
            peak.Noise = noise;
            peak.SignalToNoise = r[apex] / noise;
            return peak;
        }

        private static double Interpolate(double t0, double r0, double t1, double r1, double level)
        {
            if (r1 == r0) return t0;
            return t0 + (level - r0) * (t1 - t0) / (r1 - r0);
        }

        private static PeakPoint Point(double[] t, double[] y, double[] baseline, int i, int[] scans)
        {
            return new PeakPoint
            {
                Index = i,
                ScanNumber = scans != null && i < scans.Length ? scans[i] : i,
                RetentionTime = t[i],
                Intensity = y[i],
                Baseline = baseline[i]
            };
        }

        private void Merge(ItemCollection<Peak> peaks)
        {
            int i = 1;
            while (i < peaks.Count)
            {
                Peak a = peaks[i - 1];
                Peak b = peaks[i];
                bool touching = b.Left.Index <= a.Right.Index;
                double valley = Math.Min(a.Right.HeightAboveBaseline, b.Left.HeightAboveBaseline);
                double smaller = Math.Min(a.Apex.HeightAboveBaseline, b.Apex.HeightAboveBaseline);
                if (touching && (UseFullMerge || valley > 0.5 * smaller))
                {
                    Peak keep = a.Apex.HeightAboveBaseline >= b.Apex.HeightAboveBaseline ? a : b;
                    Peak other = keep == a ? b : a;
                    keep.MergedPeaks.Add((Peak)other.Clone());
                    keep.Left = a.Left;
                    keep.Right = b.Right;
                    keep.Area = a.Area + b.Area;
                    peaks[i - 1] = keep;
                    peaks.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Moving minimum over a window of a tenth of the trace (at least 5 points), then a moving mean of it.
        /// </summary>
        private static double[] EstimateBaseline(double[] y, int n)
        {
            int half = Math.Max(n / 20, 2);
            double[] low = new double[n];
            for (int i = 0; i < n; i++)
            {
                double m = double.MaxValue;
                for (int j = Math.Max(0, i - half); j <= Math.Min(n - 1, i + half); j++) m = Math.Min(m, y[j]);
                low[i] = m;
            }
            double[] baseline = new double[n];
            for (int i = 0; i < n; i++)
            {
                double s = 0;
                int c = 0;
                for (int j = Math.Max(0, i - half); j <= Math.Min(n - 1, i + half); j++)
                {
                    s += low[j];
                    c++;
                }
                baseline[i] = Math.Min(s / c, y[i]);
            }
            return baseline;
        }

        /// <summary>
        /// Noise as the scaled median absolute step between neighbouring points; a flat trace falls back to a
        /// thousandth of its maximum.
        /// </summary>
        private static double EstimateNoise(double[] r, int n, double max)
        {
            List<double> steps = new List<double>(n - 1);
            for (int i = 1; i < n; i++) steps.Add(Math.Abs(r[i] - r[i - 1]));
            steps.Sort();
            double median = steps[steps.Count / 2];
            double noise = 1.4826 * median / Math.Sqrt(2.0);
            if (noise <= 1e-3 * max) noise = 1e-3 * max;
            return noise;
        }
    }
}
