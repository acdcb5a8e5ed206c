// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Data): an input spectrum file of the study, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Data
{
    public class SpectrumFile
    {
        public int ID { get; set; }
        public int SpectrumFileID { get; set; }
        public string FullVirtualFileName { get; set; }
        public string FullPhysicalFileName { get; set; }
    }
}
