// Stand-in for the instrument vendor's CommonCore data SDK (scan filter enums).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.FilterEnums
{
    /// <summary>MS level of a scan; the numeric value is the level (ms = 1, ms2 = 2 ...).</summary>
    public enum MSOrderType
    {
        Any = 0,
        Ms = 1,
        Ms2 = 2,
        Ms3 = 3,
        Ms4 = 4,
        Ms5 = 5,
        Ms6 = 6,
        Ms7 = 7,
        Ms8 = 8,
        Ms9 = 9,
        Ms10 = 10,
    }
}
