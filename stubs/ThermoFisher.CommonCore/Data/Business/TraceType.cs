// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>What a chromatogram trace sums per scan.</summary>
    public enum TraceType
    {
        MassRange = 0,
        TIC = 1,
        BasePeak = 2,
    }
}
