// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>What one chromatogram trace takes: filter (null = all scans), trace type and mass ranges.</summary>
    public class ChromatogramTraceSettings : IChromatogramSettings
    {
        public ChromatogramTraceSettings()
        {
            Trace = TraceType.TIC;
        }

        public ChromatogramTraceSettings(TraceType trace)
        {
            Trace = trace;
        }

        public string Filter { get; set; }
        public TraceType Trace { get; set; }
        public Range[] MassRanges { get; set; }
    }
}
