/*
 * Replaces each group's MS1 spectrum with every MS1 scan inside a fixed retention-time window
 * centred on the group's MS2 scans. The window is widened to cover those MS2 scans and clamped to
 * the retention times at startScan and endScan. Scan headers already gathered by the base grouping
 * are discarded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.InstrumentData;

namespace TopDown.Deconvolution
{
    /// <summary>
    /// This version uses a constant MS1 window around each precursor instead of the 
    /// peptide feature finding algorithm. 
    /// </summary>
    public class PrecursorGrouperFixedWindow : PrecursorGrouperBase
    {
        public PrecursorGrouperFixedWindow(double width)
        {
            ms1Window = width; 
        }
        /// <summary>
        /// Full window width, in the same time units as scan retention times; half is applied on
        /// each side.
        /// </summary>
        public double ms1Window { get; set; }

        protected override void GetPrecursors(
            ICollection<Tuple<Target, Spectrum, IDictionary<string,Spectrum>>> precursorGroups,
            int startScan,
            int endScan,
            IInstrumentDataFileReader reader,
            DataFile dataFile,
            double mzTolerance,
            double retentionTimeToleranceInMin,
            IScanInfo[] MS1s
            )
        {
            foreach (var ptup in precursorGroups)
            {
                // Both limits come from the reader and are identical on every iteration. These
                // scan numbers must exist, or RetentionTime is read from a null scan.
                var firstScanRetentionTime = reader.GetScanInfo(startScan).RetentionTime;
                var lastScanRetentionTime = reader.GetScanInfo(endScan).RetentionTime;

                var precursorGroup = ptup.Item1;
                var precursorSpectrum = ptup.Item2; 

                precursorSpectrum.ScanHeaders.Clear(); // reset to use fixed width for all

                // The centre is the mean retention time of the last mapping's headers. For
                // example, with MS2 scans at 10.0 and 10.4 and a width of 2, the window is 9.2 to
                // 11.2.
                var delta = precursorGroup.Mappings.Last().Spectrum.ScanHeaders.Average(x => x.RetentionTime);
                var lowerLimit = delta - this.ms1Window / 2d;
                var upperLimit = delta + this.ms1Window / 2d; 

                var first = reader.GetScanInfo(precursorGroup.Mappings.Last().Spectrum.ScanHeaders.First().ScanIndex).RetentionTime;
                var last = reader.GetScanInfo(precursorGroup.Mappings.Last().Spectrum.ScanHeaders.Last().ScanIndex).RetentionTime;

                // The window is stretched so that it never starts after the first MS2 scan or ends
                // before the last one. It is then cut to the run bounds, and the cut takes
                // priority.
                if (lowerLimit > first) lowerLimit = first;
                if (lowerLimit < firstScanRetentionTime) lowerLimit = firstScanRetentionTime;
                if (upperLimit < last) upperLimit = last;
                if (upperLimit > lastScanRetentionTime) upperLimit = lastScanRetentionTime;

                for (var i = startScan; i <= endScan; i++)
                {
                    var scan = reader.GetScanInfo(i);
                    if (scan == null) continue;
                    // Stops at the first scan past the window, which relies on retention time
                    // rising with scan number.
                    if (scan.RetentionTime > upperLimit) break;
                    if (scan.Level == 1 && scan.RetentionTime >= lowerLimit
                        && scan.RetentionTime <= upperLimit)
                    {
                        AddScanHeader(precursorSpectrum, dataFile, scan.ScanIndex);
                    }
                }
            }
        }
    }
}
