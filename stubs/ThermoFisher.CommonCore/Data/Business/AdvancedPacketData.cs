// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>The extra packets of a scan: centroid stream, noise table and frequencies.</summary>
    public class AdvancedPacketData : IAdvancedPacketData
    {
        public CentroidStream CentroidData { get; set; }
        public NoiseAndBaseline[] NoiseData { get; set; }
        public double[] Frequencies { get; set; }
    }
}
