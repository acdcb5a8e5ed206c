// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>Kind of device (controller) whose data a raw file holds.</summary>
    public enum Device
    {
        None = -1,
        MS = 0,
        MSAnalog = 1,
        Analog = 2,
        UV = 3,
        Pda = 4,
        Other = 5,
    }
}
