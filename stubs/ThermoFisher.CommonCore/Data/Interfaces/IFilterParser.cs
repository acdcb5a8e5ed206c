// Stand-in for the instrument vendor's CommonCore data SDK (scan filter text).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Interfaces
{
    /// <summary>Turns a filter text into a scan filter.</summary>
    public interface IFilterParser
    {
        /// <summary>Decimal places of masses in filters made by this parser.</summary>
        int MassPrecision { get; set; }

        /// <summary>The filter of the text, or null when the text is not a filter.</summary>
        IScanFilter GetFilterFromString(string filterText);
    }
}
