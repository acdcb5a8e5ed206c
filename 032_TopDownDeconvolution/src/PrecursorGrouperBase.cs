/*
 * Groups MS2 scans into targets by precursor m/z and retention time. Each target is paired with an
 * MS1 spectrum and with one MS2 spectrum per fragmentation method. GetPrecursorGroups walks the
 * scan range once and tracks the latest MS1 scan and the next MS1 after it. Each MS2 scan either
 * joins the first existing group that lies within both tolerances or starts a new group. The
 * groups and an array of MS1 scan infos, indexed by scan number, then go to the abstract
 * GetPrecursors, where each subclass rebuilds the MS1 spectra. Only the targets are returned, and
 * they reach their spectra through their mappings.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using TopDown.InstrumentData;
using TopDown.Interfaces;

namespace TopDown.Deconvolution
{
    using DetectionType = TopDown.InstrumentData.DetectionType;

    public abstract class PrecursorGrouperBase : IPrecursorGrouper
    {
        /// <summary>
        /// Hook called once, after all MS2 scans are grouped. Item2 of each tuple is the group's
        /// MS1 spectrum and Item3 maps fragmentation method to MS2 spectrum. MS1s holds only
        /// level-1 scans at their scan-number index; every other slot is null.
        /// </summary>
        protected abstract void GetPrecursors(ICollection<Tuple<Target, Spectrum, IDictionary<string, Spectrum>>> precursorGroups, int startScan, int endScan, IInstrumentDataFileReader reader, DataFile dataFile, double mzTolerance, double retentionTimeToleranceInMin, IScanInfo[] MS1s);

        /// <summary>
        /// Covers the reader's whole scan range by passing its first and last scan numbers to the
        /// ranged overload.
        /// </summary>
        public ICollection<Target> GetPrecursorGroups(IInstrumentDataFileReader reader, DataFile dataFile, double mzTolerance, double retentionTimeToleranceInMin, DetectionType detectionTypeToIgnore = DetectionType.None, string fragmentationMethodIdOverride = null)
        {
            return GetPrecursorGroups(reader.FirstScanNumber, reader.LastScanNumber, reader, dataFile, mzTolerance, retentionTimeToleranceInMin, detectionTypeToIgnore, fragmentationMethodIdOverride);
        }

        public ICollection<Target> GetPrecursorGroups(
            int startScan,
            int endScan, 
            IInstrumentDataFileReader reader,
            DataFile dataFile,
            double mzTolerance,
            double retentionTimeToleranceInMin,
            DetectionType detectionTypeToIgnore = DetectionType.None,
            string fragmentationMethodIdOverride = null)
        {
            // Sized endScan + 1 so that scan number endScan is a valid index. Slots below
            // startScan and slots for non-MS1 scans stay null.
            IScanInfo[] scans = new IScanInfo[endScan + 1];

            if (dataFile == null)
            {
                throw new ArgumentException("Must provide data file", "dataFile");
            }

            if (dataFile.ScanHeaders.Count == 0)
            {
                throw new ArgumentException("Data file must have scan headers to be grouped.", "dataFile");
            }

            // A one-scan range skips grouping and never calls GetPrecursors. The detection-type
            // filter is not applied on this path.
            if (startScan == endScan)
            {
                var scan = reader.GetScanInfo(startScan);
                return HandleSingleScan(scan, dataFile, fragmentationMethodIdOverride);
            }

            var precursorGroups = new List<Tuple<Target, Spectrum, IDictionary<string, Spectrum>>>();
            // ms1 is the most recent MS1 seen before the current MS2, and ms1Second is the
            // following MS1. Both are reset at every MS1, so each MS2 is bracketed by its
            // neighbouring survey scans.
            IScanInfo ms1 = null;
            IScanInfo ms1Second = null;

            for (var scanNum = startScan; scanNum <= endScan; scanNum++)
            {
                var sInfo = reader.GetScanInfo(scanNum);
                if (sInfo == null || sInfo.DetectionType == detectionTypeToIgnore) continue;

                if (sInfo.Level == 1)
                {
                    scans[scanNum] = sInfo;
                    ms1 = sInfo;
                    ms1Second = null;
                    // Looks ahead for the next MS1 whose detection type is not ignored, stopping
                    // at endScan. If none is found, ms1Second stays null.
                    for (var j = scanNum + 1; j <= endScan; j++)
                    {
                        if (reader.GetScanInfo(j) == null) continue;
                        if (sInfo.DetectionType == detectionTypeToIgnore) continue;
                        if (reader.GetScanInfo(j).Level != 1 || reader.GetScanInfo(j).DetectionType == detectionTypeToIgnore) continue;
                        ms1Second = reader.GetScanInfo(j);
                        break;
                    }
                    continue;
                }

                // MS2 scans that come before any MS1 in the range are dropped.
                if (ms1 == null) continue;

                // Single() throws if a scan has zero precursors or more than one.
                var precursor = sInfo.Precursors.Single();
                var precursorMz = precursor.Mz;
                var fragmentationMethodId = string.IsNullOrEmpty(fragmentationMethodIdOverride) ? precursor.FragmentationMethodId : fragmentationMethodIdOverride;
                var detType = sInfo.DetectionType;
                var box = false;
                foreach (var pgroup in precursorGroups)
                {
                    var precursorGroup = pgroup.Item1;
                    var precursorSpectrum = pgroup.Item2;
                    // The first group in creation order that matches wins. The group's m/z stays
                    // fixed at its founding precursor, so drift does not move the centre. For
                    // example, with a tolerance of 0.01 a group at 500.000 accepts 500.008. With a
                    // tolerance of 0.5 min, a scan at 10.4 min joins when the last header of the
                    // group's last mapping is at 10.0.
                    if (Math.Abs(precursorGroup.Mz - precursorMz) <= mzTolerance
                        && Math.Abs(precursorGroup.Mappings.Last().Spectrum.ScanHeaders.Last().RetentionTime - sInfo.RetentionTime) <= retentionTimeToleranceInMin)
                    {
                        // Adds the bracketing MS1 scans to the group's MS1 spectrum. AddScanHeader
                        // skips headers the spectrum already holds, so repeated MS1s are harmless.
                        AddScanHeader(precursorSpectrum, dataFile, ms1.ScanIndex);
                        if (ms1Second != null)
                        {
                            AddScanHeader(precursorSpectrum, dataFile, ms1Second.ScanIndex);
                        }

                        Spectrum msnSpec;
                        var specDict = pgroup.Item3;
                        // Scans from a fragmentation method the group has not seen yet get their
                        // own MS2 spectrum and mapping, so one target can carry several MS2
                        // spectra.
                        if (specDict.TryGetValue(fragmentationMethodId, out msnSpec))
                        {
                            AddScanHeader(msnSpec, dataFile, sInfo.ScanIndex);
                        }
                        else
                        {
                            msnSpec = new Spectrum(2);
                            AddScanHeader(msnSpec, dataFile, sInfo.ScanIndex);
                            msnSpec.DetectionType = detType;
                            msnSpec.FragmentationMethodId = fragmentationMethodId; 
                            specDict.Add(fragmentationMethodId, msnSpec);
                            precursorGroup.CreateAndAddMapping(msnSpec);
                        }

                        box = true;
                        break;
                    }
                }

                if (box) continue;

                var newPrecursorGroup = new Target(precursorMz);
                var ms1Spec = new Spectrum(1);
                AddScanHeader(ms1Spec, dataFile, ms1.ScanIndex);

                // On this path the second MS1 is added only when its ScanIndex falls inside
                // [startScan, endScan].
                if (ms1Second != null && ms1Second.ScanIndex >= startScan && ms1Second.ScanIndex <= endScan)
                {
                    AddScanHeader(ms1Spec, dataFile, ms1Second.ScanIndex);
                }
                
                ms1Spec.DetectionType = ms1.DetectionType;
                var spec = new Spectrum(2);
                AddScanHeader(spec, dataFile, sInfo.ScanIndex);
                spec.DetectionType = detType;
                spec.FragmentationMethodId = fragmentationMethodId;
                var specDict2 = new Dictionary<string, Spectrum>();
                specDict2.Add(fragmentationMethodId, spec); 
                precursorGroups.Add(Tuple.Create(newPrecursorGroup, ms1Spec, (IDictionary<string, Spectrum>)specDict2));
                newPrecursorGroup.CreateAndAddMapping(ms1Spec);
                newPrecursorGroup.CreateAndAddMapping(spec);
            }

            // Subclasses may replace the MS1 headers gathered above. The tuple wrappers are
            // discarded after this call.
            GetPrecursors(precursorGroups, startScan, endScan, reader, dataFile, mzTolerance, retentionTimeToleranceInMin, scans);

            return precursorGroups.Select(t => t.Item1).ToList();
        }

        /// <summary>
        /// Looks the header up in the data file by number and adds it only if the spectrum lacks
        /// that ScanIndex, so the call can be repeated safely.
        /// </summary>
        protected void AddScanHeader(Spectrum spectrum, DataFile dataFile, int scanNumber)
        {
            var scanHeader = dataFile.GetScanHeader(scanNumber);
            if (!spectrum.ContainsScanHeader(scanHeader.ScanIndex)) spectrum.AddScanHeader(scanHeader);
        }

        /// <summary>
        /// Wraps one scan as a level-2 spectrum whatever its actual level. The precursor m/z is
        /// used when the scan has one.
        /// </summary>
        private ICollection<Target> HandleSingleScan(IScanInfo scanInfo, DataFile dataFile, string fragmentationMethodIdOverride)
        {
            Target target;
            string fragmentationMethodId;
            if (scanInfo.Precursors != null && scanInfo.Precursors.Count > 0)
            {
                var precursor = scanInfo.Precursors.Single();
                target = new Target(precursor.Mz);
                fragmentationMethodId = string.IsNullOrEmpty(fragmentationMethodIdOverride) ? precursor.FragmentationMethodId : fragmentationMethodIdOverride;
            }
            else
            {
                // With no precursor, an m/z-less target is made and the method falls back to "CID"
                // unless an override applies.
                target = new Target();
                fragmentationMethodId = "CID";
            }
            var dt = scanInfo.DetectionType;
            var spec = new Spectrum(2);
            AddScanHeader(spec, dataFile, scanInfo.ScanIndex);
            spec.DetectionType = dt;
            spec.FragmentationMethodId = fragmentationMethodId;
            target.CreateAndAddMapping(spec);
            return new List<Target> {target};
        }
    }

}
