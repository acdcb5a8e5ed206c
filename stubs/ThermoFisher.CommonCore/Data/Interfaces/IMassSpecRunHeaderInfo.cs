// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Interfaces
{
    /// <summary>Run settings an MS device writer stores in the run header.</summary>
    public interface IMassSpecRunHeaderInfo
    {
        double ExpectedRunTime { get; set; }
        double MassResolution { get; set; }
        int Precision { get; set; }
        string Comment1 { get; set; }
        string Comment2 { get; set; }
    }
}
