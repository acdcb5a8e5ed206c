// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>Options for averaging FT scans.</summary>
    public class FtAverageOptions
    {
        /// <summary>When set, the averaged scan's noise table is built from the scans' stored noise tables.</summary>
        public bool UseNoiseTableWhenAvailable { get; set; }
    }
}
