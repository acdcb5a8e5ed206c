// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>Flags of a centroid peak.</summary>
    [Flags]
    public enum PeakOptions
    {
        None = 0,
        Saturated = 1,
        Fragmented = 2,
        Merged = 4,
        Exception = 8,
        Reference = 16,
        Modified = 32,
    }
}
