// Stand-in for the instrument vendor's CommonCore data SDK (raw-file writer).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Interfaces
{
    /// <summary>Writer of a UV device.</summary>
    public interface IUvDeviceWriter : IDeviceWriter
    {
    }
}
