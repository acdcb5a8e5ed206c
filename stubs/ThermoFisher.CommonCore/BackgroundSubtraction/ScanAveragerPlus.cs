// Stand-in for the instrument vendor's CommonCore data SDK (scan averaging).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.BackgroundSubtraction
{
    /// <summary>Scan averaging on a raw file (profile points interpolated and summed, centroids merged within tolerance, divided by the scan count).</summary>
    public class ScanAveragerPlus : IScanAveragePlus
    {
        private readonly IRawDataPlus _rawFile;

        private ScanAveragerPlus(IRawDataPlus rawFile)
        {
            _rawFile = rawFile;
        }

        public static IScanAveragePlus FromFile(IRawDataPlus rawFile)
        {
            return new ScanAveragerPlus(rawFile);
        }

        public Scan AverageScans(List<int> scanNumbers, MassOptions options, bool alwaysMergeSegments)
        {
            return _rawFile.AverageScans(scanNumbers, options ?? _rawFile.DefaultMassOptions(), new FtAverageOptions { UseNoiseTableWhenAvailable = true }, alwaysMergeSegments);
        }
    }
}
