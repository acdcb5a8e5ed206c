// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>One centroid (label) peak with its details.</summary>
    public class LabelPeak
    {
        public double Mass { get; set; }
        public double Intensity { get; set; }
        public double Resolution { get; set; }
        public double Baseline { get; set; }
        public double Noise { get; set; }
        public double Charge { get; set; }
        public PeakOptions Flag { get; set; }
    }
}
