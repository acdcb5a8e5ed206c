// Stand-in for the instrument vendor's CommonCore data SDK (scan filter enums).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.FilterEnums
{
    /// <summary>Ion polarity ('+' or '-' in the filter text).</summary>
    public enum PolarityType
    {
        Negative = 0,
        Positive = 1,
        Any = 2,
    }
}
