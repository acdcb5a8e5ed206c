/*
 * Runs the original grouper over data that grows batch by batch. It returns the groups that are
 * complete together with the scan number where the next batch should restart. Except at end of
 * file, groups whose MS1 or MS2 scans reach the last minutes of the current data are held back.
 * The restart point is lowered to the earliest MS1 of any group that may be incomplete, so the
 * next call can regroup it with later scans.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.InstrumentData;

namespace TopDown.Deconvolution
{
    public class PrecursorGrouperMultipleBatches
    {
        public Tuple<ICollection<Target>, int> GetPrecursorGroups(
            IInstrumentDataFileReader reader,
            DataFile dataFile,
            double mzTolerance,
            double retentionTimeToleranceInMin,
            bool firstSpectra,
            bool endOfFile,
            int firstMs1ScanNumber)
        {
            // The first batch starts at the reader's first scan. Later batches start at the scan
            // number returned by the previous call.
            var startScan = firstSpectra ? reader.FirstScanNumber : firstMs1ScanNumber;
            
            var precursorGrouper = new PrecursorGrouperOriginal(); 

            var precursorGroups = new List<Target>();
            if (!endOfFile)
            {
                // Cutoff for the tail of the data. For example, a last scan at 30.0 min with a 0.5
                // min tolerance gives 29.5, and groups with scans after 29.5 are treated as
                // incomplete.
                var firstScanRetTime = reader.GetScanInfo(reader.LastScanNumber).RetentionTime - retentionTimeToleranceInMin;
                var intermediatePrecursorGroups = precursorGrouper.GetPrecursorGroups(startScan, reader.LastScanNumber, reader, dataFile, mzTolerance,
                    retentionTimeToleranceInMin).OrderBy(p => p.Mz).ToList();
                // Starts at the last scan, so the restart point can only move earlier from here.
                firstMs1ScanNumber = reader.LastScanNumber;
                var ms1S = new List<int>(); 
                firstMs1ScanNumber = GetFirstMs1ScanNumber(intermediatePrecursorGroups, firstScanRetTime, ms1S, firstMs1ScanNumber);

                foreach (var intermediatePrecursorGroup in intermediatePrecursorGroups)
                {
                    // Keeps a group only if its MS1 spectrum's last header does not pass the
                    // restart point. Groups that pass it are left for the next batch, which
                    // regroups them from that point.
                    if (intermediatePrecursorGroup.Mappings.First().Spectrum.ScanHeaders.Last().ScanIndex <= firstMs1ScanNumber)
                    {
                        precursorGroups.Add(intermediatePrecursorGroup);
                    }
                }
            }
            else
            {
                // At end of file every group is returned, and the restart point is simply the last
                // scan.
                firstMs1ScanNumber = reader.LastScanNumber; 
                precursorGroups.AddRange(precursorGrouper.GetPrecursorGroups(startScan, reader.LastScanNumber, reader, dataFile,
                    mzTolerance, retentionTimeToleranceInMin).OrderBy(p => p.Mz).ToList());   
            }

            return new Tuple<ICollection<Target>, int>(precursorGroups, firstMs1ScanNumber);
        }

        /// <summary>
        /// Returns the smallest earliest-MS1 ScanIndex among groups that meet any of the conditions
        /// below, or the incoming value if none does. Groups are visited from the end of the list,
        /// which is the highest m/z after the caller's sort. ms1s receives each group's first MS1
        /// header index in visiting order.
        /// </summary>
        public int GetFirstMs1ScanNumber(List<Target> intermediatePrecursorGroups, double firstScanRetentionTime,
            List<int> ms1s, int firstMs1ScanNumber)
        {

            var firstScan = firstMs1ScanNumber;

            for (int j = intermediatePrecursorGroups.Count() - 1; j >= 0; j--)
            {
                var ms1 = intermediatePrecursorGroups[j].Mappings.First().Spectrum;
                var lastSpectrum = intermediatePrecursorGroups[j].Mappings.Last().Spectrum;

                var ms1RetentionTime = ms1.ScanHeaders.Max(x => x.RetentionTime);
                var lastSpectrumRetentionTime = lastSpectrum.ScanHeaders.Max(x => x.RetentionTime);
                var ms1ScanNumber = ms1.ScanHeaders.Min(x => x.ScanIndex);
                var lastSpectrumScanNumber = ms1.ScanHeaders.Max(x => x.ScanIndex);
                ms1s.Add(ms1.ScanHeaders.First().ScanIndex);

                // The group's MS2 scans reach past the cutoff, so the group may gain more scans in
                // the next batch.
                if (lastSpectrumRetentionTime > firstScanRetentionTime && firstScan > ms1ScanNumber)
                {
                    firstScan = ms1ScanNumber;
                }

                if (ms1RetentionTime > firstScanRetentionTime && firstScan > ms1ScanNumber)
                {
                    firstScan = ms1ScanNumber;
                }

                // The MS2 scans run later than every MS1 in the group.
                if (ms1RetentionTime < lastSpectrumRetentionTime && firstScan > ms1ScanNumber)
                {
                    firstScan = ms1ScanNumber;
                }

                // The current restart point lies strictly inside the group's MS1 scan range and
                // would split it.
                if (firstScan > ms1ScanNumber && firstScan < lastSpectrumScanNumber)
                {
                    firstScan = ms1ScanNumber;
                }
            }

            return firstScan;
        }
    }
}
