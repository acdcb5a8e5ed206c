// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>Scan data as (position, intensity) points in one or more mass segments.</summary>
    public class SegmentedScan
    {
        public SegmentedScan()
        {
            Positions = new double[0];
            Intensities = new double[0];
            Flags = new PeakOptions[0];
            SegmentLengths = new int[0];
            Ranges = new Range[0];
        }

        public int ScanNumber { get; set; }
        public double[] Positions { get; set; }
        public double[] Intensities { get; set; }
        public PeakOptions[] Flags { get; set; }
        public int[] SegmentLengths { get; set; }
        public Range[] Ranges { get; set; }
        public int SegmentCount { get { return SegmentLengths == null ? 0 : SegmentLengths.Length; } }
        public int PositionCount { get { return Positions == null ? 0 : Positions.Length; } }

        public SegmentedScan DeepClone()
        {
            return new SegmentedScan
            {
                ScanNumber = ScanNumber,
                Positions = (double[])Positions.Clone(),
                Intensities = (double[])Intensities.Clone(),
                Flags = (PeakOptions[])(Flags ?? new PeakOptions[0]).Clone(),
                SegmentLengths = (int[])(SegmentLengths ?? new int[0]).Clone(),
                Ranges = (Ranges ?? new Range[0]).Select(r => new Range(r.Low, r.High)).ToArray()
            };
        }
    }
}
