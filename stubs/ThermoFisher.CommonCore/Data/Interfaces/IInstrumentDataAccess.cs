// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Business;

namespace ThermoFisher.CommonCore.Data.Interfaces
{
    /// <summary>Identity of the instrument (device) that acquired the data.</summary>
    public interface IInstrumentDataAccess
    {
        string Name { get; }
        string Model { get; }
        string SerialNumber { get; }
        string SoftwareVersion { get; }
        string HardwareVersion { get; }
        string[] ChannelLabels { get; }
        DataUnits Units { get; }
        string Flags { get; }
        string AxisLabelX { get; }
        string AxisLabelY { get; }
        bool IsValid { get; }
    }
}
