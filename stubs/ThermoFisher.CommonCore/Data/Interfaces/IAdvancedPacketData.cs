// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Business;

namespace ThermoFisher.CommonCore.Data.Interfaces
{
    /// <summary>The extra packets of a scan: centroid stream, noise table and frequencies.</summary>
    public interface IAdvancedPacketData
    {
        CentroidStream CentroidData { get; }
        NoiseAndBaseline[] NoiseData { get; }
        double[] Frequencies { get; }
    }
}
