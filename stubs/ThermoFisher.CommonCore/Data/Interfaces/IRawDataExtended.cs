// Stand-in for the instrument vendor's CommonCore data SDK (raw-file reader).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Interfaces
{
    /// <summary>Raw-file access including each scan's extended data blocks.</summary>
    public interface IRawDataExtended : IRawDataPlus
    {
        IExtendedScanData GetExtendedScanData(int scanNumber);
        byte[] GetAdditionalScanData(int scanNumber);
    }
}
