// Stand-in for the nodes' host program SDK (Thermo.Magellan.MassSpec): a chromatogram: retention times and intensities, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.MassSpec
{
    public class Chromatogram
    {
        public Chromatogram(ChroTraceType traceType)
        {
            TraceType = traceType;
            RetentionTimes = new List<double>();
            Intensities = new List<double>();
        }

        public ChroTraceType TraceType { get; private set; }
        public List<double> RetentionTimes { get; private set; }
        public List<double> Intensities { get; private set; }
    }
}
