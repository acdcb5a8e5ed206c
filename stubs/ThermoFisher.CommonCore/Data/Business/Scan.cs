// Stand-in for the instrument vendor's CommonCore data SDK (scans and averaging).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>
    /// A scan with its statistics, profile/segmented data and (when present) centroid stream.
    /// Scans add (+, peaks/points merged within ToleranceOptions) and divide (/, intensities scaled).
    /// </summary>
    public class Scan
    {
        public Scan()
        {
            ScanStatistics = new ScanStatistics();
            SegmentedScan = new SegmentedScan();
            ToleranceOptions = new MassOptions(10, ToleranceUnits.ppm, 4);
        }

        public ScanStatistics ScanStatistics { get; set; }
        public SegmentedScan SegmentedScan { get; set; }
        public CentroidStream CentroidScan { get; set; }
        public bool PreferCentroids { get; set; }
        public IScanAdd ScanAdder { get; set; }
        public MassOptions ToleranceOptions { get; set; }

        /// <summary>Noise table stored with the scan, if any.</summary>
        public NoiseAndBaseline[] NoiseData { get; set; }

        public bool HasCentroidStream
        {
            get { return CentroidScan != null && CentroidScan.Length > 0; }
        }

        /// <summary>Reads a scan (statistics, segmented data, centroid stream and noise table) from a raw file.</summary>
        public static Scan FromFile(IRawData rawData, int scanNumber)
        {
            if (rawData == null) return null;
            var stats = rawData.GetScanStatsForScanNumber(scanNumber);
            var packets = rawData.GetAdvancedPacketData(scanNumber);
            return new Scan
            {
                ScanStatistics = stats,
                SegmentedScan = rawData.GetSegmentedScanFromScanNumber(scanNumber, stats),
                CentroidScan = packets.CentroidData ?? new CentroidStream { ScanNumber = scanNumber },
                NoiseData = packets.NoiseData,
                PreferCentroids = stats.IsCentroidScan
            };
        }

        /// <summary>
        /// The parts of the scan inside the given ranges. With trimMassRange the statistics' mass range is the
        /// kept data's extent, otherwise the ranges' extent; with recalculateStatistics TIC and base peak come from the kept data.
        /// </summary>
        public Scan Slice(IRangeAccess[] ranges, bool trimMassRange, bool recalculateStatistics)
        {
            Func<double, bool> inside = m => ranges.Any(r => m >= r.Low && m <= r.High);
            var result = new Scan
            {
                ScanStatistics = (ScanStatistics ?? new ScanStatistics()).Clone(),
                PreferCentroids = PreferCentroids,
                ScanAdder = ScanAdder,
                ToleranceOptions = ToleranceOptions,
                NoiseData = NoiseData == null ? null : NoiseData.Where(n => inside(n.Mass)).ToArray()
            };
            var seg = SegmentedScan ?? new SegmentedScan();
            var keep = Enumerable.Range(0, seg.PositionCount).Where(i => inside(seg.Positions[i])).ToArray();
            result.SegmentedScan = new SegmentedScan
            {
                ScanNumber = seg.ScanNumber,
                Positions = keep.Select(i => seg.Positions[i]).ToArray(),
                Intensities = keep.Select(i => seg.Intensities[i]).ToArray(),
                Flags = keep.Select(i => seg.Flags != null && i < seg.Flags.Length ? seg.Flags[i] : PeakOptions.None).ToArray(),
                Ranges = ranges.Select(r => new Range(r.Low, r.High)).ToArray()
            };
            result.SegmentedScan.SegmentLengths = result.SegmentedScan.Ranges
                .Select(r => result.SegmentedScan.Positions.Count(p => p >= r.Low && p <= r.High)).ToArray();
            if (CentroidScan != null)
            {
                var peaks = CentroidScan.GetLabelPeaks().Where(p => inside(p.Mass)).ToArray();
                result.CentroidScan = new CentroidStream { ScanNumber = CentroidScan.ScanNumber, Coefficients = CentroidScan.Coefficients };
                result.CentroidScan.SetLabelPeaks(peaks);
                result.CentroidScan.RefreshBaseDetails();
            }
            if (trimMassRange)
            {
                var masses = result.DataMasses();
                result.ScanStatistics.LowMass = masses.Length > 0 ? masses.Min() : 0;
                result.ScanStatistics.HighMass = masses.Length > 0 ? masses.Max() : 0;
            }
            else if (ranges.Length > 0)
            {
                result.ScanStatistics.LowMass = ranges.Min(r => r.Low);
                result.ScanStatistics.HighMass = ranges.Max(r => r.High);
            }
            if (recalculateStatistics)
            {
                result.RecalculateStatistics();
            }
            return result;
        }

        /// <summary>The noise table: the stored one, else one entry per centroid with its noise and baseline.</summary>
        public NoiseAndBaseline[] GenerateNoiseTable()
        {
            if (NoiseData != null && NoiseData.Length > 0)
            {
                return NoiseData;
            }
            if (CentroidScan == null || CentroidScan.Length == 0)
            {
                return new NoiseAndBaseline[0];
            }
            var table = new NoiseAndBaseline[CentroidScan.Length];
            for (int i = 0; i < table.Length; i++)
            {
                table[i] = new NoiseAndBaseline
                {
                    Mass = (float)CentroidScan.Masses[i],
                    Noise = CentroidScan.Noises != null && i < CentroidScan.Noises.Length ? (float)CentroidScan.Noises[i] : 0f,
                    Baseline = CentroidScan.Baselines != null && i < CentroidScan.Baselines.Length ? (float)CentroidScan.Baselines[i] : 0f
                };
            }
            return table;
        }

        /// <summary>Sum of two scans; uses the left scan's ScanAdder when set.</summary>
        public static Scan operator +(Scan first, Scan second)
        {
            if (first == null) return second;
            if (second == null) return first;
            if (first.ScanAdder != null)
            {
                var added = first.ScanAdder.Add(first, second);
                if (added != null && added.ScanAdder == null) added.ScanAdder = first.ScanAdder;
                return added;
            }
            var sum = ScanMath.Combine(new[] { first, second }, first.ToleranceOptions, 1.0, false);
            sum.ScanAdder = first.ScanAdder;
            return sum;
        }

        /// <summary>The scan with all intensities (and TIC, base peak intensity) divided by the divisor.</summary>
        public static Scan operator /(Scan scan, double divisor)
        {
            var result = new Scan
            {
                ScanStatistics = scan.ScanStatistics.Clone(),
                SegmentedScan = scan.SegmentedScan.DeepClone(),
                CentroidScan = scan.CentroidScan == null ? null : scan.CentroidScan.DeepClone(),
                PreferCentroids = scan.PreferCentroids,
                ScanAdder = scan.ScanAdder,
                ToleranceOptions = scan.ToleranceOptions,
                NoiseData = scan.NoiseData
            };
            for (int i = 0; i < result.SegmentedScan.Intensities.Length; i++)
            {
                result.SegmentedScan.Intensities[i] /= divisor;
            }
            if (result.CentroidScan != null)
            {
                for (int i = 0; i < result.CentroidScan.Length; i++)
                {
                    result.CentroidScan.Intensities[i] /= divisor;
                }
                result.CentroidScan.RefreshBaseDetails();
            }
            result.ScanStatistics.TIC /= divisor;
            result.ScanStatistics.BasePeakIntensity /= divisor;
            return result;
        }

        /// <summary>TIC, base peak and point count from the data (centroids when present).</summary>
        internal void RecalculateStatistics()
        {
            double[] masses, intensities;
            if (HasCentroidStream)
            {
                masses = CentroidScan.Masses.Take(CentroidScan.Length).ToArray();
                intensities = CentroidScan.Intensities.Take(CentroidScan.Length).ToArray();
            }
            else
            {
                masses = SegmentedScan.Positions;
                intensities = SegmentedScan.Intensities;
            }
            ScanStatistics.TIC = intensities.Sum();
            ScanStatistics.BasePeakIntensity = 0;
            ScanStatistics.BasePeakMass = 0;
            for (int i = 0; i < intensities.Length; i++)
            {
                if (intensities[i] > ScanStatistics.BasePeakIntensity)
                {
                    ScanStatistics.BasePeakIntensity = intensities[i];
                    ScanStatistics.BasePeakMass = masses[i];
                }
            }
            ScanStatistics.PacketCount = masses.Length;
        }

        private double[] DataMasses()
        {
            return HasCentroidStream ? CentroidScan.Masses.Take(CentroidScan.Length).ToArray() : SegmentedScan.Positions;
        }
    }
}
