// Stand-in for the instrument vendor's CommonCore data SDK (raw-file container).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.RawFileReader
{
    /// <summary>The method text of one instrument.</summary>
    internal class MethodEntry
    {
        public string Name = string.Empty;
        public string FriendlyName = string.Empty;
        public string Text = string.Empty;
    }
}
