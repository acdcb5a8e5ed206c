// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Interfaces
{
    /// <summary>The tagged blocks of extended data stored with a scan.</summary>
    public interface IExtendedScanData
    {
        IList<IDataSegment> DataSegments { get; }
    }
}
