// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>Units of a mass tolerance.</summary>
    public enum ToleranceUnits
    {
        amu = 0,
        mmu = 1,
        ppm = 2,
    }
}
