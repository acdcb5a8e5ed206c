// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>Run settings an MS device writer stores in the run header.</summary>
    public class MassSpecRunHeaderInfo : IMassSpecRunHeaderInfo
    {
        public double ExpectedRunTime { get; set; }
        public double MassResolution { get; set; }
        public int Precision { get; set; }
        public string Comment1 { get; set; }
        public string Comment2 { get; set; }
    }
}
