/*
 * Rebuilds each group's MS1 spectrum from the MS1 scans whose m/z range contains the group's m/z.
 * From the group's current first and last MS1 scan numbers, it searches backward and forward for
 * the nearest MS1 covering that m/z. It then collects every covering MS1 between those two points.
 * The existing MS1 headers are replaced with the collected ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.InstrumentData;
using TopDown.Interfaces;

namespace TopDown.Deconvolution
{
    public class PrecursorGrouperOriginal : PrecursorGrouperBase
    {

        protected override void GetPrecursors(
            ICollection<Tuple<Target, Spectrum, IDictionary<string, Spectrum>>> precursorGroups, 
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
                var precursorGroup = ptup.Item1; 
                var precursorSpectrum = ptup.Item2;

                var scanHeaders = new List<int>();
                foreach (var scan in precursorGroup.Mappings.First().Spectrum.ScanHeaders)
                {
                    scanHeaders.Add(scan.ScanIndex);
                }
                var first = precursorGroup.Mappings.First().Spectrum.ScanHeaders.First().ScanIndex;
                var last = precursorGroup.Mappings.First().Spectrum.ScanHeaders.Last().ScanIndex;

                var mz = precursorGroup.Mz; 
                // Starts the search at the current first MS1 itself and moves backward. For
                // example, with headers at 10 and 14 and m/z 850, if scan 10 spans 400 to 600,
                // scan 9 is empty and scan 8 covers 850, the search stops at 8. If no covering
                // scan is found, it stops at 0.
                for (; first >= 0; first--)
                {
                    if (MS1s[first] != null)
                    {
                        var ms1Scan = MS1s[first];
                        // A scan reporting both bounds as 0 has EndMz set to 1000000 on the shared
                        // scan object. Later checks for this and other groups then treat it as
                        // covering that whole range.
                        if (ms1Scan.StartMz == 0 && ms1Scan.EndMz == 0) ms1Scan.EndMz = 1000000;
                        if (first == 0 || (ms1Scan != null && mz >= ms1Scan.StartMz && mz <= ms1Scan.EndMz)) break;
                    }

                    if (first == 0) break;
                }

                // Searches forward in the same way, stopping at the last array slot if no covering
                // MS1 follows.
                for (; last < MS1s.Length; last++)
                {
                    if (MS1s[last] != null)
                    {
                        var ms1Scan = MS1s[last];
                        if (ms1Scan.StartMz == 0 && ms1Scan.EndMz == 0) ms1Scan.EndMz = 1000000;
                        if (last == MS1s.Length - 1 || (mz >= ms1Scan.StartMz && mz <= ms1Scan.EndMz)
                            ) break;
                    }

                    if (last == MS1s.Length - 1) break;
                }

                var usefull = new List<int>();
                for (var ms1ScanNum = first; ms1ScanNum <= last; ms1ScanNum++)
                {
                    if (MS1s[ms1ScanNum] != null && mz >= MS1s[ms1ScanNum].StartMz && mz <= MS1s[ms1ScanNum].EndMz)
                    {
                        usefull.Add(MS1s[ms1ScanNum].ScanIndex);
                    }
                }

                // The base class adds the MS1 spectrum as each group's first mapping, so this
                // empties the spectrum that the loop below refills.
                precursorGroup.Mappings.First().Spectrum.ScanHeaders.Clear();
                foreach (var scanNum in usefull)
                {
                    // Treats the stored ScanIndex as a scan number for the reader.
                    var scan = reader.GetScanInfo(scanNum);
                    AddScanHeader(precursorSpectrum, dataFile, scan.ScanIndex);
                }
            }
        }
    }
}
