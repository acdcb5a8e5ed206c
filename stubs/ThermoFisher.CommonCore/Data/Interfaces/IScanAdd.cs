// Stand-in for the instrument vendor's CommonCore data SDK (scans and averaging).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Business;

namespace ThermoFisher.CommonCore.Data.Interfaces
{
    /// <summary>A rule for adding one scan to another (used by Scan's + operator when set as its ScanAdder).</summary>
    public interface IScanAdd
    {
        Scan Add(Scan first, Scan second);
    }
}
