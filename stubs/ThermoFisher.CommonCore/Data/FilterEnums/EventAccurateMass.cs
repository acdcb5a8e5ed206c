// Stand-in for the instrument vendor's CommonCore data SDK (scan filter enums).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.FilterEnums
{
    /// <summary>Accurate-mass setting of a scan event ("AM" in the filter text when on).</summary>
    public enum EventAccurateMass
    {
        Internal = 0,
        External = 1,
        Off = 2,
        On = 3,
    }
}
