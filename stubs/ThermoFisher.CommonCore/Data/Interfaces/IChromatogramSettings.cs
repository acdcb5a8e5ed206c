// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Business;

namespace ThermoFisher.CommonCore.Data.Interfaces
{
    /// <summary>What one chromatogram trace takes: filter, trace type and mass ranges.</summary>
    public interface IChromatogramSettings
    {
        string Filter { get; }
        TraceType Trace { get; }
        Range[] MassRanges { get; }
    }
}
