// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Interfaces
{
    /// <summary>Read access to a closed range [Low, High].</summary>
    public interface IRangeAccess
    {
        double Low { get; }
        double High { get; }
    }
}
