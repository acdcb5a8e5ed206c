// Stand-in for the nodes' host program SDK (Thermo.Magellan.MassSpec): where a spectrum comes from: file, scan and retention time, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.MassSpec
{
    public class SpectrumIdentifier
    {
        public int FileID { get; set; }
        public int ScanNumber { get; set; }
        public double RetentionTime { get; set; }
        public int MasterScanNumber { get; set; }

        public SpectrumIdentifier Clone()
        {
            return (SpectrumIdentifier)MemberwiseClone();
        }
    }
}
