// Stand-in for the instrument vendor's data SDK (element and isotope-simulation types), written from
// the callers in ThermoFisher.CommonCore.Element; not the vendor's code.
using System;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>
    /// A theoretical isotope peak and the measured peak matched to it (0 when none).
    /// </summary>
    [Serializable]
    public class SpecialPacket
    {
        public double MassTheory { get; set; }

        public double IntensityTheory { get; set; }

        public double MassMeasured { get; set; }

        public double IntensityMeasured { get; set; }

        public PacketMatchMode MatchMode { get; set; }

        public bool Matched { get; set; }

        public int OriginalPeakIndex { get; set; } = -1;
    }
}
