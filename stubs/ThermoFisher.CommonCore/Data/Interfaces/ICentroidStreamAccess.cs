// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Business;

namespace ThermoFisher.CommonCore.Data.Interfaces
{
    /// <summary>Read access to a centroid (label) stream: parallel arrays, one entry per peak.</summary>
    public interface ICentroidStreamAccess
    {
        int Length { get; }
        double[] Masses { get; }
        double[] Intensities { get; }
        double[] Resolutions { get; }
        double[] Baselines { get; }
        double[] Noises { get; }
        double[] Charges { get; }
        PeakOptions[] Flags { get; }
    }
}
