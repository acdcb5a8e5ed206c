// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>Noise and baseline level measured at one mass.</summary>
    public class NoiseAndBaseline
    {
        public float Mass { get; set; }
        public float Noise { get; set; }
        public float Baseline { get; set; }
    }
}
