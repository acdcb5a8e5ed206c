// Stand-in for the instrument vendor's CommonCore data SDK (scan events and filters).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Interfaces
{
    /// <summary>The scan events of a method, in segments.</summary>
    public interface IScanEvents
    {
        int ScanEventSegments { get; }
        int GetEventCount(int segment);
        IScanEvent GetEvent(int segment, int eventNumber);
    }
}
