// Stand-in for the instrument vendor's CommonCore data SDK (scans and averaging).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>
    /// Averaging and subtraction of scans. Profile data: every scan is linearly interpolated onto the union of
    /// all positions and summed. Centroids: peaks of all scans, sorted by mass, are grouped while they lie within
    /// the mass tolerance of the group's first peak; a group becomes one peak at its intensity-weighted mass.
    /// </summary>
    internal static class ScanMath
    {
        public static Scan Combine(IList<Scan> scans, MassOptions tolerance, double divisor, bool useNoiseTables)
        {
            tolerance = tolerance ?? new MassOptions(10, ToleranceUnits.ppm, 4);
            var first = scans[0];
            var result = new Scan
            {
                ScanStatistics = first.ScanStatistics.Clone(),
                PreferCentroids = first.PreferCentroids,
                ToleranceOptions = tolerance
            };
            // Profile (segmented) data
            var union = scans.SelectMany(s => s.SegmentedScan.Positions).Distinct().OrderBy(m => m).ToArray();
            var sum = new double[union.Length];
            foreach (var s in scans)
            {
                var pos = s.SegmentedScan.Positions;
                var inten = s.SegmentedScan.Intensities;
                for (int i = 0; i < union.Length; i++)
                {
                    sum[i] += Interpolate(pos, inten, union[i]);
                }
            }
            result.SegmentedScan = new SegmentedScan
            {
                ScanNumber = first.ScanStatistics.ScanNumber,
                Positions = union,
                Intensities = sum.Select(v => v / divisor).ToArray(),
                Flags = new PeakOptions[union.Length],
                SegmentLengths = new[] { union.Length },
                Ranges = new[] { new Range(scans.Min(s => s.ScanStatistics.LowMass), scans.Max(s => s.ScanStatistics.HighMass)) }
            };
            // Centroid data
            if (scans.Any(s => s.HasCentroidStream))
            {
                var peaks = scans.Where(s => s.HasCentroidStream).SelectMany(s => s.CentroidScan.GetLabelPeaks()).OrderBy(p => p.Mass).ToList();
                var merged = new List<LabelPeak>();
                int start = 0;
                while (start < peaks.Count)
                {
                    int end = start + 1;
                    double tol = tolerance.GetToleranceAtMass(peaks[start].Mass);
                    while (end < peaks.Count && peaks[end].Mass - peaks[start].Mass <= tol) end++;
                    var group = peaks.GetRange(start, end - start);
                    double total = group.Sum(p => p.Intensity);
                    var top = group.OrderByDescending(p => p.Intensity).First();
                    merged.Add(new LabelPeak
                    {
                        Mass = total > 0 ? group.Sum(p => p.Mass * p.Intensity) / total : group.Average(p => p.Mass),
                        Intensity = total / divisor,
                        Noise = group.Average(p => p.Noise),
                        Baseline = group.Average(p => p.Baseline),
                        Resolution = top.Resolution,
                        Charge = top.Charge,
                        Flag = group.Count > 1 ? top.Flag | PeakOptions.Merged : top.Flag
                    });
                    start = end;
                }
                result.CentroidScan = new CentroidStream { ScanNumber = first.ScanStatistics.ScanNumber };
                result.CentroidScan.SetLabelPeaks(merged.ToArray());
                result.CentroidScan.RefreshBaseDetails();
            }
            if (useNoiseTables && scans.Any(s => s.NoiseData != null && s.NoiseData.Length > 0))
            {
                result.NoiseData = scans.Where(s => s.NoiseData != null).SelectMany(s => s.NoiseData)
                    .GroupBy(n => Math.Round(n.Mass, 2))
                    .Select(g => new NoiseAndBaseline { Mass = (float)g.Key, Noise = g.Average(n => n.Noise), Baseline = g.Average(n => n.Baseline) })
                    .OrderBy(n => n.Mass).ToArray();
            }
            result.ScanStatistics.LowMass = scans.Min(s => s.ScanStatistics.LowMass);
            result.ScanStatistics.HighMass = scans.Max(s => s.ScanStatistics.HighMass);
            result.RecalculateStatistics();
            return result;
        }

        /// <summary>Foreground minus background; what drops to zero or below is removed from centroids and clipped to 0 in profiles.</summary>
        public static Scan Subtract(Scan foreground, Scan background, MassOptions tolerance)
        {
            tolerance = tolerance ?? new MassOptions(10, ToleranceUnits.ppm, 4);
            var result = foreground / 1.0;
            var seg = result.SegmentedScan;
            for (int i = 0; i < seg.PositionCount; i++)
            {
                seg.Intensities[i] = Math.Max(0, seg.Intensities[i] - Interpolate(background.SegmentedScan.Positions, background.SegmentedScan.Intensities, seg.Positions[i]));
            }
            if (result.CentroidScan != null && result.CentroidScan.Length > 0)
            {
                var bg = background.CentroidScan == null ? new LabelPeak[0] : background.CentroidScan.GetLabelPeaks();
                var kept = new List<LabelPeak>();
                foreach (var p in result.CentroidScan.GetLabelPeaks())
                {
                    double tol = tolerance.GetToleranceAtMass(p.Mass);
                    p.Intensity -= bg.Where(b => Math.Abs(b.Mass - p.Mass) <= tol).Sum(b => b.Intensity);
                    if (p.Intensity > 0) kept.Add(p);
                }
                result.CentroidScan.SetLabelPeaks(kept.ToArray());
                result.CentroidScan.RefreshBaseDetails();
            }
            result.RecalculateStatistics();
            return result;
        }

        /// <summary>Linear interpolation of a sorted profile at x; 0 outside it (and at x between points more than one gap away).</summary>
        private static double Interpolate(double[] x, double[] y, double at)
        {
            if (x == null || x.Length == 0) return 0;
            int idx = Array.BinarySearch(x, at);
            if (idx >= 0) return y[idx];
            idx = ~idx;
            if (idx == 0 || idx >= x.Length) return 0;
            double x0 = x[idx - 1], x1 = x[idx];
            return y[idx - 1] + (y[idx] - y[idx - 1]) * (at - x0) / (x1 - x0);
        }
    }
}
