// Stand-in for the instrument vendor's CommonCore data SDK (scan filter enums).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.FilterEnums
{
    /// <summary>An on/off flag of a filter that may also be left open (Any).</summary>
    public enum TriState
    {
        On = 0,
        Off = 1,
        Any = 2,
    }
}
