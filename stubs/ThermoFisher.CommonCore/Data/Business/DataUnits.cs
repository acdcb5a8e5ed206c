// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>Units of a device's data channel.</summary>
    public enum DataUnits
    {
        None = 0,
        AbsorbanceUnits = 1,
        MilliAbsorbanceUnits = 2,
        MicroAbsorbanceUnits = 3,
        Volts = 4,
        MilliVolts = 5,
        MicroVolts = 6,
    }
}
