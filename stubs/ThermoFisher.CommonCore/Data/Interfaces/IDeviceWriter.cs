// Stand-in for the instrument vendor's CommonCore data SDK (raw-file writer).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Interfaces
{
    /// <summary>What every device writer has.</summary>
    public interface IDeviceWriter : IDisposable
    {
        bool HasError { get; }
        string ErrorMessage { get; }
    }
}
