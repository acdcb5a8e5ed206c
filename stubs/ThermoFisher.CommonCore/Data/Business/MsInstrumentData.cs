// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>All that an MS device writer stores for one scan.</summary>
    public class MsInstrumentData : IMsInstrumentData
    {
        public IScanEvent EventData { get; set; }
        public ScanStatistics StatisticsData { get; set; }
        public SegmentedScan ScanData { get; set; }
        public CentroidStream CentroidData { get; set; }
        public NoiseAndBaseline[] NoiseData { get; set; }
        public double[] Frequencies { get; set; }
        /// <summary>Extended data blocks of the scan (e.g. an instrument's own subsections), each a header and its bytes.</summary>
        public IList<IDataSegment> ExtendedData { get; set; }

        /// <summary>The data of a scan object (for example an averaged scan) under the given event.</summary>
        public static MsInstrumentData FromScanAndEvent(Scan scan, IScanEvent scanEvent)
        {
            return new MsInstrumentData
            {
                EventData = scanEvent,
                StatisticsData = scan.ScanStatistics,
                ScanData = scan.SegmentedScan,
                CentroidData = scan.HasCentroidStream ? scan.CentroidScan : null,
                NoiseData = scan.GenerateNoiseTable()
            };
        }
    }
}
