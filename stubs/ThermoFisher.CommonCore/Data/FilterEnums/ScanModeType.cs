// Stand-in for the instrument vendor's CommonCore data SDK (scan filter enums).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.FilterEnums
{
    /// <summary>Scan mode (Full, Z, SIM, SRM, CRM, Q1MS, Q3MS in the filter text).</summary>
    public enum ScanModeType
    {
        Full = 0,
        Zoom = 1,
        SIM = 2,
        SRM = 3,
        CRM = 4,
        Any = 5,
        Q1MS = 6,
        Q3MS = 7,
    }
}
