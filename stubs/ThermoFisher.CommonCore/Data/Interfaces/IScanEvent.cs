// Stand-in for the instrument vendor's CommonCore data SDK (scan events and filters).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Interfaces
{
    /// <summary>How a scan was acquired.</summary>
    public interface IScanEvent : IScanEventBase
    {
        bool IsCustom { get; }
        int ScanTypeIndex { get; }
        int MassCalibratorCount { get; }
        double GetMassCalibrator(int index);
    }
}
