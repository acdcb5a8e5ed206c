// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Business;

namespace ThermoFisher.CommonCore.Data.Interfaces
{
    /// <summary>All that an MS device writer stores for one scan.</summary>
    public interface IMsInstrumentData
    {
        IScanEvent EventData { get; }
        ScanStatistics StatisticsData { get; }
        SegmentedScan ScanData { get; }
        CentroidStream CentroidData { get; }
        NoiseAndBaseline[] NoiseData { get; }
        double[] Frequencies { get; }
    }
}
