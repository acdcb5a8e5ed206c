// Stand-in for the instrument vendor's data SDK (element and isotope-simulation types), written from
// the callers in ThermoFisher.CommonCore.Element; not the vendor's code.
using System;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>
    /// An MS/MS centroid with its noise.
    /// </summary>
    [Serializable]
    public class SimplePacketMsMs
    {
        public double Mass { get; set; }

        public double Intensity { get; set; }

        public double Noise { get; set; }
    }
}
