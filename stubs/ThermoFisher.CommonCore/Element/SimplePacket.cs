// Stand-in for the instrument vendor's data SDK (element and isotope-simulation types), written from
// the callers in ThermoFisher.CommonCore.Element; not the vendor's code.
using System;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>
    /// A measured centroid: mass, intensity and its position in the caller's arrays.
    /// </summary>
    [Serializable]
    public class SimplePacket
    {
        public double Mass { get; set; }

        public double Intensity { get; set; }

        public int OriginalDataIndex { get; set; }
    }
}
