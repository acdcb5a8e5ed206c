// Stand-in for the nodes' host program SDK (Thermo.Magellan.MassSpec): how a scan was taken, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.MassSpec
{
    public class ScanEvent
    {
        public MSOrderType MSOrder { get; set; }
        public ActivationTypes ActivationTypes { get; set; }
        public MassAnalyzerType MassAnalyzer { get; set; }
        public double IsolationMass { get; set; }
        public double IsolationWidth { get; set; }

        public ScanEvent Clone()
        {
            return (ScanEvent)MemberwiseClone();
        }
    }
}
