// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Interfaces
{
    /// <summary>One status log record: time (minutes) and the values of the status log columns.</summary>
    public interface IStatusLogEntry
    {
        double Time { get; }
        object[] Values { get; }
    }
}
