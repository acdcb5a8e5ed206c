// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>State of a sample's barcode.</summary>
    public enum BarcodeStatusType
    {
        NotRead = 0,
        Read = 1,
        Unreadable = 2,
        Error = 3,
        Wait = 4,
    }
}
