// Stand-in for the instrument vendor's CommonCore data SDK (raw-file container).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.RawFileReader
{
    /// <summary>One stored scan.</summary>
    internal class ScanRecord
    {
        public ScanStatistics Statistics = new ScanStatistics();
        public ScanEventBuilder Event = new ScanEventBuilder();
        public SegmentedScan Data = new SegmentedScan();
        public CentroidStream Centroids;
        public NoiseAndBaseline[] Noise;
        public double[] Frequencies;
        public List<IDataSegment> Extended;
    }
}
