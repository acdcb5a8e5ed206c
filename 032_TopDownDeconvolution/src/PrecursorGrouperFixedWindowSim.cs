/*
 * Builds each group's MS1 spectrum from a fixed retention-time window, the same as the
 * fixed-window grouper. Within that window it prefers SIM scans whose m/z range covers the group's
 * m/z. When no covering SIM scan exists, every MS1 in the window is used. Candidates come from the
 * MS1 array passed in by the base class rather than from the reader.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using TopDown.InstrumentData;

namespace TopDown.Deconvolution
{
    using ScanMode = TopDown.InstrumentData.ScanMode;

    /// <summary>
    /// This version uses a constant MS1 window around each precursor instead of the 
    /// Peptide feature finting algorithm to generate the final precursorGrouping. 
    /// However, this version will still utilize MS1s in the precursors. 
    /// </summary>
    public class PrecursorGrouperFixedWindowSim : PrecursorGrouperBase
    {
        /// <summary>
        /// Full window width, set once in the constructor; each side of the centre gets half.
        /// </summary>
        private double _ms1Window { get; }
        public PrecursorGrouperFixedWindowSim(double width)
        {
            this._ms1Window = width;
        }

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
                var firstScanRetentionTime = reader.GetScanInfo(startScan).RetentionTime;
                var lastScanRetentionTime = reader.GetScanInfo(endScan).RetentionTime;

                var precursorGroup = ptup.Item1;
                var precursorSpectrum = ptup.Item2; 

                precursorSpectrum.ScanHeaders.Clear(); // reset to use fixed width for all

                // The centre is the mean retention time of the last mapping's headers. The limits
                // are then widened to cover the first and last MS2 scans and clamped to the
                // retention times at startScan and endScan.
                var delta = precursorGroup.Mappings.Last().Spectrum.ScanHeaders.Average(x => x.RetentionTime);
                var lowerLimit = delta - this._ms1Window / 2d;
                var upperLimit = delta + this._ms1Window / 2d; 

                var first = reader.GetScanInfo(precursorGroup.Mappings.Last().Spectrum.ScanHeaders.First().ScanIndex).RetentionTime;
                var last = reader.GetScanInfo(precursorGroup.Mappings.Last().Spectrum.ScanHeaders.Last().ScanIndex).RetentionTime;

                if (lowerLimit > first) lowerLimit = first;
                if (lowerLimit < firstScanRetentionTime) lowerLimit = firstScanRetentionTime;
                if (upperLimit < last) upperLimit = last;
                if (upperLimit > lastScanRetentionTime) upperLimit = lastScanRetentionTime;
                var mz = precursorGroup.Mz;

                // Candidates are collected first and committed later, because finding a SIM scan
                // can discard the earlier choices.
                var scanNums = new List<IScanInfo>();
                var simIsNotEmpty = false;
                // Expands the fixed width around precursor. 
                for (var i = startScan; i <= endScan; i++)
                {
                    // Indexed by scan number. Only MS1 scans seen by the base grouping are
                    // non-null, so MS2 scans are skipped here.
                    var scan = MS1s[i];
                    if (scan == null) continue;

                    // Stops at the first scan past the upper limit, which assumes retention time
                    // increases with scan number.
                    if (scan.RetentionTime > upperLimit) break;
                    if (scan.Level == 1 && scan.RetentionTime >= lowerLimit
                        && scan.RetentionTime <= upperLimit)
                    {
                        // A SIM scan counts only if it covers the target. For example, m/z 750
                        // lies inside a 700 to 800 SIM scan but not inside a 400 to 600 one.
                        if (scan.ScanMode == ScanMode.SIM && mz >= scan.StartMz && mz <= scan.EndMz)
                        {
                            // Once the first covering SIM scan appears, the full-range scans
                            // gathered so far are dropped. From then on only covering SIM scans
                            // are added.
                            if (!simIsNotEmpty)
                            {
                                simIsNotEmpty = true;
                                scanNums.Clear(); // Remove the high res scans
                                scanNums.Add(scan);
                            }

                            scanNums.Add(scan);
                        }
                        else if (!simIsNotEmpty)
                        {
                            scanNums.Add(scan);
                        }
                    }
                }

                // Duplicates in scanNums have no effect, because AddScanHeader skips headers the
                // spectrum already holds.
                foreach (var scanNumber in scanNums)
                {
                    AddScanHeader(precursorSpectrum, dataFile, scanNumber.ScanIndex);
                }
            }
        }
    }
}
