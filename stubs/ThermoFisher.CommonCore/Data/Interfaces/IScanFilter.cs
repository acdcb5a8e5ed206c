// Stand-in for the instrument vendor's CommonCore data SDK (scan events and filters).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Interfaces
{
    /// <summary>A scan filter: the fields of a filter text, where a field may be left open (Any). ToString gives the text.</summary>
    public interface IScanFilter : IScanEventBase
    {
        /// <summary>Decimal places of masses in the text.</summary>
        int MassPrecision { get; set; }
    }
}
