// Stand-in for the instrument vendor's CommonCore data SDK (scan filter enums).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.FilterEnums
{
    /// <summary>Centroid ('c') or profile ('p') data.</summary>
    public enum ScanDataType
    {
        Centroid = 0,
        Profile = 1,
        Any = 2,
    }
}
